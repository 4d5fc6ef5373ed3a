// Stand-in for the Google Play Games server's storage: small JSON files in GooglePlayServer.DataFolder, shared by every host process, written atomically.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using UnityEngine;

// Base of the plug-in's managers here: results are handed out from the next frame's Update, and Poll reads the shared files each frame.
public abstract class GooglePlayService<T> : SA_Singleton<T> where T : MonoBehaviour
{
	private List<Action> later = new List<Action>();

	internal void Later(Action action)
	{
		later.Add(action);
	}

	/// <summary>
	/// Actions queued by Later run on the next frame, not inside the call that queued them, so the
	/// plug-in's callbacks come asynchronously. The list is swapped out before it runs, so anything
	/// queued while it runs waits one more frame.
	/// </summary>
	protected void Update()
	{
		if (later.Count > 0)
		{
			List<Action> now = later;
			later = new List<Action>();
			foreach (Action action in now)
				action();
		}
		Poll();
	}

	protected virtual void Poll()
	{
	}
}

internal class PlayerRecord { public string id; public string name; }
internal class SnapshotRecord { public string title; public string description; public string coverImageUrl = ""; public long lastModified; public long playedTime; public byte[] data = new byte[0]; }
internal class ScoreEntry { public long score; public long time; }
internal class ScoreRecord { public string playerId; public string name; public List<ScoreEntry> scores = new List<ScoreEntry>(); }
internal class ParticipantRecord { public string id; public string playerId; public string name; public string status; }
internal class RoomRecord { public string id; public long created; public bool auto; public string status; public List<ParticipantRecord> participants = new List<ParticipantRecord>(); }
internal class InvitationRecord { public string id; public string type; public string from; public string fromName; public string fromParticipant; public string to; public string target; public long created; }
internal class ResultRecord { public string participantId; public int result; public int placing; }
internal class MatchRecord { public string id; public string status; public long created; public long updated; public bool autoMatch; public string pending; public byte[] data = new byte[0]; public List<ParticipantRecord> participants = new List<ParticipantRecord>(); public List<ResultRecord> results = new List<ResultRecord>(); }
internal class NotificationRecord { public int id; public string title; public string message; public long fireAt; }

internal static class GooglePlayStore
{
	private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

	public static string Me { get { return GooglePlayServer.PlayerId; } }

	public static string MyName { get { return string.IsNullOrEmpty(GooglePlayServer.PlayerName) ? GooglePlayServer.PlayerId : GooglePlayServer.PlayerName; } }

	public static bool SignedIn { get { return GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED && !string.IsNullOrEmpty(Me); } }

	public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

	public static void Log(string text)
	{
		Debug.Log("[GooglePlay] " + text);
	}

	public static string Dir(params string[] parts)
	{
		string path = string.IsNullOrEmpty(GooglePlayServer.DataFolder) ? Path.Combine(Application.persistentDataPath ?? ".", "googleplay") : GooglePlayServer.DataFolder;
		foreach (string part in parts)
			path = Path.Combine(path, Safe(part));
		Directory.CreateDirectory(path);
		return path;
	}

	public static string File(string dir, string name)
	{
		return Path.Combine(dir, Safe(name) + ".json");
	}

	public static string Safe(string name)
	{
		if (string.IsNullOrEmpty(name))
			return "_";
		foreach (char c in Path.GetInvalidFileNameChars())
			name = name.Replace(c, '_');
		return name;
	}

	public static string NewId(string prefix)
	{
		return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	public static T Read<T>(string path) where T : class
	{
		try
		{
			if (!System.IO.File.Exists(path))
				return null;
			return JsonSerializer.Deserialize<T>(System.IO.File.ReadAllText(path), options);
		}
		catch (IOException) { return null; }
		catch (JsonException) { return null; }
	}

	public static List<T> ReadAll<T>(string dir) where T : class
	{
		List<T> list = new List<T>();
		string[] files = Directory.GetFiles(dir, "*.json");
		Array.Sort(files, string.CompareOrdinal);
		foreach (string file in files)
		{
			if (!file.EndsWith(".json"))
				continue;
			T item = Read<T>(file);
			if (item != null)
				list.Add(item);
		}
		return list;
	}

	public static void Write(string path, object value)
	{
		WriteBytes(path, JsonSerializer.SerializeToUtf8Bytes(value, value.GetType(), options));
	}

	public static void WriteBytes(string path, byte[] bytes)
	{
		// The bytes go to a temporary file named for this process, which then replaces the target
		// in one move. Other host processes reading the shared folder see either the old file or
		// the new one, never a partly written one.
		string tmp = path + "." + Environment.ProcessId + ".tmp";
		System.IO.File.WriteAllBytes(tmp, bytes);
		System.IO.File.Move(tmp, path, true);
	}

	public static void Delete(string path)
	{
		try { System.IO.File.Delete(path); } catch (IOException) { }
	}

	// One writer at a time for the files several players change (rooms, matches, invitations).
	public static IDisposable Lock()
	{
		string path = Path.Combine(Dir(), ".lock");
		// The lock is an exclusive handle on the .lock file. It is tried 5000 times with a 1 ms
		// sleep after each failure, so at least about five seconds pass before the exception. The
		// caller must dispose the returned stream to let other processes in.
		for (int i = 0; i < 5000; i++)
		{
			try { return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
			catch (IOException) { Thread.Sleep(1); }
		}
		throw new IOException("[GooglePlay] the data folder lock is held: " + path);
	}

	public static PlayerRecord Player(string id)
	{
		return Read<PlayerRecord>(File(Dir("players"), id));
	}

	public static List<PlayerRecord> Players()
	{
		return ReadAll<PlayerRecord>(Dir("players"));
	}

	public static string NameOf(string playerId)
	{
		PlayerRecord player = Player(playerId);
		return player != null && !string.IsNullOrEmpty(player.name) ? player.name : playerId;
	}

	public static string FirstOtherPlayer()
	{
		foreach (PlayerRecord player in Players())
			if (player.id != Me)
				return player.id;
		return null;
	}

	public static ParticipantRecord Participant(string playerId, string status)
	{
		return new ParticipantRecord { id = "p_" + playerId, playerId = playerId, name = playerId == Me ? MyName : NameOf(playerId), status = status };
	}

	public static GP_Participant ToParticipant(ParticipantRecord p)
	{
		return new GP_Participant(p.id, p.playerId, p.status, "", "", p.name);
	}

	public static string InvitationPath(string id)
	{
		return File(Dir("invitations"), id);
	}

	public static List<InvitationRecord> InvitationsTo(string playerId)
	{
		List<InvitationRecord> list = ReadAll<InvitationRecord>(Dir("invitations")).FindAll(i => i.to == playerId);
		list.Sort((a, b) => a.created.CompareTo(b.created));
		return list;
	}

	public static void DeleteInvitationsFor(string target)
	{
		foreach (InvitationRecord invitation in ReadAll<InvitationRecord>(Dir("invitations")))
			if (invitation.target == target)
				Delete(InvitationPath(invitation.id));
	}

	public static GP_Invite ToInvite(InvitationRecord record)
	{
		GP_Invite invite = new GP_Invite();
		invite.Id = record.id;
		invite.InvitationType = record.type == "TURN_BASED" ? GP_InvitationType.INVITATION_TYPE_TURN_BASED : GP_InvitationType.INVITATION_TYPE_REAL_TIME;
		invite.Participant = new GP_Participant(record.fromParticipant, record.from, "INVITED", "", "", record.fromName);
		invite.Variant = 0;
		invite.CreationTimestamp = record.created;
		return invite;
	}
}
