// Stand-in for Stan's GooglePlayRTM: real-time rooms kept as files in the data folder (rooms/<id>.json) and packets relayed through per-participant inbox folders (rtm/<room>/<participant>/).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GooglePlayRTM : GooglePlayService<GooglePlayRTM>
{
	public static Action<AndroidActivityResult> ActionInvitationBoxUIClosed = delegate { };
	public static Action<GP_GamesStatusCodes> ActionJoinedRoom = delegate { };
	public static Action<GP_GamesStatusCodes> ActionRoomConnected = delegate { };
	public static Action<GP_GamesStatusCodes> ActionRoomCreated = delegate { };
	public static Action<GP_RTM_Network_Package> ActionDataRecieved = delegate { };
	public static Action<GP_RTM_Room> ActionRoomUpdated = delegate { };
	public static Action<string[]> ActionPeerDeclined = delegate { };
	public static Action<string[]> ActionPeerLeft = delegate { };
	public static Action<string[]> ActionPeersDisconnected = delegate { };

	private GP_RTM_Room _currentRoom = new GP_RTM_Room();
	private string roomId;
	private string roomStatus;
	private bool activeRaised;
	private int sendSeq;
	private Dictionary<string, string> peers = new Dictionary<string, string>();

	public GP_RTM_Room currentRoom { get { return _currentRoom; } }

	private static string MyPid { get { return "p_" + GooglePlayStore.Me; } }

	private static string RoomPath(string id)
	{
		return GooglePlayStore.File(GooglePlayStore.Dir("rooms"), id);
	}

	/// <summary>
	/// minPlayers and maxPlayers are ignored. Google Play uses them as the opponent range for
	/// auto-matching, but this stub always pairs exactly two players.
	/// </summary>
	public void FindMatch(int minPlayers, int maxPlayers)
	{
		if (!Ready("FindMatch"))
			return;
		Leave(false);
		RoomRecord room = null;
		using (GooglePlayStore.Lock())
		{
			// Joins the oldest room still waiting for an opponent (rooms older than a minute are stale: the game gives up after 30 s).
			long now = GooglePlayStore.Now;
			foreach (RoomRecord r in GooglePlayStore.ReadAll<RoomRecord>(GooglePlayStore.Dir("rooms")))
				if (r.auto && r.status == "AUTO_MATCHING" && r.participants.Count == 1 && r.participants[0].playerId != GooglePlayStore.Me && now - r.created < 60000 && (room == null || r.created < room.created))
					room = r;
			if (room != null)
			{
				room.participants.Add(GooglePlayStore.Participant(GooglePlayStore.Me, "JOINED"));
				room.status = "ACTIVE";
			}
			else
			{
				room = new RoomRecord { id = GooglePlayStore.NewId("room-"), created = now, auto = true, status = "AUTO_MATCHING" };
				room.participants.Add(GooglePlayStore.Participant(GooglePlayStore.Me, "JOINED"));
			}
			room.participants.Sort((a, b) => string.CompareOrdinal(a.id, b.id));
			GooglePlayStore.Write(RoomPath(room.id), room);
		}
		Enter(room);
		GP_RTM_Room entered = _currentRoom;
		if (room.status == "ACTIVE")
		{
			GooglePlayStore.Log(GooglePlayStore.Me + " joined room " + room.id + " of " + room.participants.Find(p => p.playerId != GooglePlayStore.Me).playerId);
			Later(() => { if (entered != _currentRoom) return; ActionJoinedRoom(GP_GamesStatusCodes.STATUS_OK); ActionRoomConnected(GP_GamesStatusCodes.STATUS_OK); RaiseUpdated(entered); });
		}
		else
		{
			GooglePlayStore.Log(GooglePlayStore.Me + " created room " + room.id + ", waiting for an opponent");
			Later(() => { if (entered != _currentRoom) return; ActionRoomCreated(GP_GamesStatusCodes.STATUS_OK); RaiseUpdated(entered); });
		}
	}

	/// <summary>
	/// minPlayers and maxPlayers are ignored here as well. The room holds only the creator and the
	/// invited ids.
	/// </summary>
	public void InviteMatch(int minPlayers, int maxPlayers, string[] playersToInvite)
	{
		if (!Ready("InviteMatch"))
			return;
		Leave(false);
		RoomRecord room = new RoomRecord { id = GooglePlayStore.NewId("room-"), created = GooglePlayStore.Now, auto = false, status = "INVITING" };
		room.participants.Add(GooglePlayStore.Participant(GooglePlayStore.Me, "JOINED"));
		List<string> invited = new List<string>();
		foreach (string id in playersToInvite ?? new string[0])
			if (!string.IsNullOrEmpty(id) && id != GooglePlayStore.Me && !invited.Contains(id))
			{
				invited.Add(id);
				room.participants.Add(GooglePlayStore.Participant(id, "INVITED"));
			}
		room.participants.Sort((a, b) => string.CompareOrdinal(a.id, b.id));
		using (GooglePlayStore.Lock())
		{
			GooglePlayStore.Write(RoomPath(room.id), room);
			foreach (string id in invited)
			{
				InvitationRecord invitation = new InvitationRecord { id = GooglePlayStore.NewId("inv-"), type = "REAL_TIME", from = GooglePlayStore.Me, fromName = GooglePlayStore.MyName, fromParticipant = MyPid, to = id, target = room.id, created = GooglePlayStore.Now };
				GooglePlayStore.Write(GooglePlayStore.InvitationPath(invitation.id), invitation);
			}
		}
		Enter(room);
		GooglePlayStore.Log(GooglePlayStore.Me + " invited " + (invited.Count == 0 ? "nobody" : string.Join(", ", invited)) + " to room " + room.id);
		GP_RTM_Room entered = _currentRoom;
		Later(() => { if (entered != _currentRoom) return; ActionRoomCreated(GP_GamesStatusCodes.STATUS_OK); RaiseUpdated(entered); });
	}

	public void OpenInvitationBoxUI(int minPlayers, int maxPlayers)
	{
		// The plug-in's player picker: here it picks the first other player known to the server.
		string other = Ready("OpenInvitationBoxUI") ? GooglePlayStore.FirstOtherPlayer() : null;
		if (other == null)
		{
			GooglePlayStore.Log("invitation box: no other player to pick, closed");
			Later(() => ActionInvitationBoxUIClosed(new AndroidActivityResult(AdroidActivityResultCodes.RESULT_CANCELED)));
			return;
		}
		GooglePlayStore.Log("invitation box: picked " + other + " (" + GooglePlayStore.NameOf(other) + ")");
		Later(() => ActionInvitationBoxUIClosed(new AndroidActivityResult(AdroidActivityResultCodes.RESULT_OK)));
		InviteMatch(minPlayers, maxPlayers, new string[] { other });
	}

	public void AcceptInvitation(string invitationId)
	{
		if (!Ready("AcceptInvitation"))
			return;
		Leave(false);
		RoomRecord room = null;
		string error = null;
		using (GooglePlayStore.Lock())
		{
			string path = GooglePlayStore.InvitationPath(invitationId);
			InvitationRecord invitation = GooglePlayStore.Read<InvitationRecord>(path);
			if (invitation == null || invitation.type != "REAL_TIME" || invitation.to != GooglePlayStore.Me)
				error = "no such invitation";
			else
			{
				GooglePlayStore.Delete(path);
				room = GooglePlayStore.Read<RoomRecord>(RoomPath(invitation.target));
				if (room == null || !room.participants.Exists(p => p.playerId != GooglePlayStore.Me && p.status == "JOINED"))
				{
					error = "the room is closed";
					room = null;
				}
				else
				{
					ParticipantRecord mine = room.participants.Find(p => p.playerId == GooglePlayStore.Me);
					if (mine == null)
						room.participants.Add(mine = GooglePlayStore.Participant(GooglePlayStore.Me, "JOINED"));
					mine.status = "JOINED";
					room.participants.Sort((a, b) => string.CompareOrdinal(a.id, b.id));
					if (!room.participants.Exists(p => p.status == "INVITED"))
						room.status = "ACTIVE";
					GooglePlayStore.Write(RoomPath(room.id), room);
				}
			}
		}
		GooglePlayInvitationManager.Handled(invitationId);
		if (room == null)
		{
			GooglePlayStore.Log("invitation " + invitationId + " not accepted: " + error);
			Later(() => ActionJoinedRoom(GP_GamesStatusCodes.STATUS_INVALID_REAL_TIME_ROOM_ID));
			return;
		}
		Enter(room);
		GooglePlayStore.Log(GooglePlayStore.Me + " accepted invitation " + invitationId + " and joined room " + room.id);
		GP_RTM_Room entered = _currentRoom;
		Later(() =>
		{
			if (entered != _currentRoom)
				return;
			ActionJoinedRoom(GP_GamesStatusCodes.STATUS_OK);
			if (entered.status == GP_RTM_RoomStatus.ROOM_STATUS_ACTIVE)
				ActionRoomConnected(GP_GamesStatusCodes.STATUS_OK);
			RaiseUpdated(entered);
		});
	}

	public void DeclineInvitation(string invitationId)
	{
		using (GooglePlayStore.Lock())
		{
			string path = GooglePlayStore.InvitationPath(invitationId);
			InvitationRecord invitation = GooglePlayStore.Read<InvitationRecord>(path);
			if (invitation != null)
			{
				GooglePlayStore.Delete(path);
				RoomRecord room = GooglePlayStore.Read<RoomRecord>(RoomPath(invitation.target));
				if (room != null)
				{
					ParticipantRecord mine = room.participants.Find(p => p.playerId == GooglePlayStore.Me);
					if (mine != null)
						mine.status = "DECLINED";
					if (!room.participants.Exists(p => p.status == "INVITED") && room.participants.FindAll(p => p.status == "JOINED").Count < 2)
						room.status = "DELETED";
					GooglePlayStore.Write(RoomPath(room.id), room);
				}
			}
		}
		GooglePlayInvitationManager.Handled(invitationId);
		GooglePlayStore.Log(GooglePlayStore.Me + " declined invitation " + invitationId);
	}

	public void LeaveRoom()
	{
		Leave(true);
	}

	/// <summary>
	/// sendType is ignored. Every packet goes to each joined peer and is delivered once, in send
	/// order, even when the type is unreliable, which Google Play may drop or reorder.
	/// </summary>
	public void SendDataToAll(byte[] data, GP_RTM_PackageType sendType)
	{
		if (roomId == null)
		{
			GooglePlayStore.Log("data not sent: not in a room");
			return;
		}
		List<string> to = new List<string>();
		foreach (KeyValuePair<string, string> peer in peers)
			if (peer.Value == "JOINED")
			{
				to.Add(peer.Key);
				try { GooglePlayStore.WriteBytes(Path.Combine(GooglePlayStore.Dir("rtm", roomId, peer.Key), sendSeq.ToString("D10") + "_" + MyPid + ".pkt"), data); }
				catch (IOException) { }
			}
		sendSeq++;
		GooglePlayStore.Log(GooglePlayStore.Me + " sent " + data.Length + " bytes to " + (to.Count == 0 ? "nobody" : string.Join(", ", to)) + " in room " + roomId);
	}

	private void OnApplicationQuit()
	{
		Leave(false);
	}

	private bool Ready(string what)
	{
		if (GooglePlayStore.SignedIn)
			return true;
		GooglePlayStore.Log(what + ": not signed in");
		return false;
	}

	private void Enter(RoomRecord room)
	{
		roomId = room.id;
		roomStatus = null;
		activeRaised = false;
		sendSeq = 0;
		peers.Clear();
		_currentRoom = new GP_RTM_Room();
		Apply(room);
	}

	private void Apply(RoomRecord room)
	{
		roomStatus = room.status;
		foreach (ParticipantRecord p in room.participants)
			if (p.playerId != GooglePlayStore.Me)
				peers[p.id] = p.status;
		_currentRoom.id = room.id;
		_currentRoom.creationTimestamp = room.created;
		_currentRoom.status = room.status == "INVITING" ? GP_RTM_RoomStatus.ROOM_STATUS_INVITING : room.status == "AUTO_MATCHING" ? GP_RTM_RoomStatus.ROOM_STATUS_AUTO_MATCHING : room.status == "ACTIVE" ? GP_RTM_RoomStatus.ROOM_STATUS_ACTIVE : GP_RTM_RoomStatus.ROOM_STATUS_DELETED;
		_currentRoom.participants = room.participants.ConvertAll(GooglePlayStore.ToParticipant);
	}

	private void RaiseUpdated(GP_RTM_Room room)
	{
		if (room == _currentRoom && room.status == GP_RTM_RoomStatus.ROOM_STATUS_ACTIVE)
			activeRaised = true;
		ActionRoomUpdated(room);
	}

	private void Leave(bool raise)
	{
		if (roomId != null)
		{
			string id = roomId;
			using (GooglePlayStore.Lock())
			{
				RoomRecord room = GooglePlayStore.Read<RoomRecord>(RoomPath(id));
				if (room != null)
				{
					ParticipantRecord mine = room.participants.Find(p => p.playerId == GooglePlayStore.Me);
					if (mine != null)
						mine.status = "LEFT";
					if (room.participants.Exists(p => p.status == "JOINED"))
						GooglePlayStore.Write(RoomPath(id), room);
					else
					{
						// Last one out: the room and its pending invitations go.
						GooglePlayStore.Delete(RoomPath(id));
						GooglePlayStore.DeleteInvitationsFor(id);
					}
				}
			}
			string packets = Path.Combine(GooglePlayStore.Dir("rtm"), GooglePlayStore.Safe(id));
			try { Directory.Delete(File.Exists(RoomPath(id)) ? Path.Combine(packets, GooglePlayStore.Safe(MyPid)) : packets, true); } catch (IOException) { }
			GooglePlayStore.Log(GooglePlayStore.Me + " left room " + id);
		}
		roomId = null;
		roomStatus = null;
		activeRaised = false;
		peers.Clear();
		GP_RTM_Room empty = new GP_RTM_Room();
		_currentRoom = empty;
		if (raise)
			Later(() => ActionRoomUpdated(empty));
	}

	protected override void Poll()
	{
		if (roomId == null)
			return;
		// Packets first: what a peer sent before leaving arrives before the news that it left.
		Deliver();
		string path = RoomPath(roomId);
		RoomRecord room = GooglePlayStore.Read<RoomRecord>(path);
		if (room == null)
		{
			if (File.Exists(path))
				return;
			// The room is gone from the server: every peer still in it is lost.
			List<string> lost = new List<string>();
			foreach (KeyValuePair<string, string> peer in peers)
				if (peer.Value == "JOINED")
					lost.Add(peer.Key);
			GooglePlayStore.Log("room " + roomId + " is gone");
			Leave(false);
			if (lost.Count > 0)
				ActionPeerLeft(lost.ToArray());
			return;
		}
		List<string> declined = new List<string>();
		List<string> left = new List<string>();
		bool changed = room.status != roomStatus;
		foreach (ParticipantRecord p in room.participants)
		{
			string old;
			if (p.playerId == GooglePlayStore.Me || (peers.TryGetValue(p.id, out old) && old == p.status))
				continue;
			changed = true;
			if (p.status == "DECLINED")
				declined.Add(p.id);
			if (p.status == "LEFT")
				left.Add(p.id);
			if (p.status == "JOINED")
				GooglePlayStore.Log(p.playerId + " joined room " + room.id);
		}
		if (!changed)
			return;
		if (left.Count > 0)
			Deliver();
		bool wasActive = _currentRoom.status == GP_RTM_RoomStatus.ROOM_STATUS_ACTIVE;
		Apply(room);
		GP_RTM_Room current = _currentRoom;
		if (!wasActive && current.status == GP_RTM_RoomStatus.ROOM_STATUS_ACTIVE)
		{
			GooglePlayStore.Log("room " + room.id + " is active");
			ActionRoomConnected(GP_GamesStatusCodes.STATUS_OK);
		}
		if (current == _currentRoom)
			RaiseUpdated(current);
		if (declined.Count > 0 && current == _currentRoom)
		{
			GooglePlayStore.Log("room " + room.id + ": " + string.Join(", ", declined) + " declined");
			ActionPeerDeclined(declined.ToArray());
		}
		if (left.Count > 0 && current == _currentRoom)
		{
			GooglePlayStore.Log("room " + room.id + ": " + string.Join(", ", left) + " left");
			ActionPeerLeft(left.ToArray());
		}
		Deliver();
	}

	// Hands out the packets in this player's inbox in the order they were sent, each once, after the room was reported active.
	internal void Deliver()
	{
		if (roomId == null || !activeRaised)
			return;
		string id = roomId;
		string[] files = Directory.GetFiles(GooglePlayStore.Dir("rtm", id, MyPid));
		Array.Sort(files, string.CompareOrdinal);
		foreach (string file in files)
		{
			if (!file.EndsWith(".pkt") || roomId != id)
				continue;
			string name = Path.GetFileNameWithoutExtension(file);
			string from = name.Substring(name.IndexOf('_') + 1);
			byte[] data;
			try { data = File.ReadAllBytes(file); File.Delete(file); }
			catch (IOException) { return; }
			GooglePlayStore.Log(GooglePlayStore.Me + " received " + data.Length + " bytes from " + from + " in room " + id);
			ActionDataRecieved(new GP_RTM_Network_Package(from, data));
		}
	}
}
