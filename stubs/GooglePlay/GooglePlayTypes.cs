// Stand-in for Stan's Android Native data types (results, players, scores, participants, invitations, rooms, matches, snapshots, enums).
using System;
using System.Collections.Generic;

public enum GPConnectionState { STATE_UNCONFIGURED, STATE_DISCONNECTED, STATE_CONNECTING, STATE_CONNECTED }
public enum GPBoardTimeSpan { ALL_TIME, WEEK, TODAY }
public enum GPCollectionType { GLOBAL, FRIENDS }
public enum GP_GamesStatusCodes { STATUS_OK, STATUS_INTERNAL_ERROR, STATUS_CLIENT_RECONNECT_REQUIRED, STATUS_MULTIPLAYER_ERROR_INVALID_OPERATION, STATUS_INVALID_REAL_TIME_ROOM_ID, STATUS_MATCH_ERROR_INVALID_MATCH_STATE, STATUS_SNAPSHOT_NOT_FOUND }
public enum AdroidActivityResultCodes { RESULT_CANCELED = 0, RESULT_OK = -1 }
public enum GP_InvitationType { INVITATION_TYPE_REAL_TIME, INVITATION_TYPE_TURN_BASED }
public enum GP_RTM_PackageType { RELIABLE, UNRELIABLE }
public enum GP_RTM_RoomStatus { ROOM_VARIANT_DEFAULT = -1, ROOM_STATUS_INVITING = 0, ROOM_STATUS_AUTO_MATCHING = 1, ROOM_STATUS_CONNECTING = 2, ROOM_STATUS_ACTIVE = 3, ROOM_STATUS_DELETED = 4 }
public enum GP_TBM_MatchStatus { MATCH_STATUS_AUTO_MATCHING, MATCH_STATUS_ACTIVE, MATCH_STATUS_COMPLETE, MATCH_STATUS_EXPIRED, MATCH_STATUS_CANCELED }
public enum GP_TBM_MatchTurnStatus { MATCH_TURN_STATUS_INVITED, MATCH_TURN_STATUS_MY_TURN, MATCH_TURN_STATUS_THEIR_TURN, MATCH_TURN_STATUS_COMPLETE }
public enum GP_TBM_MatchesSortOrder { SORT_ORDER_MOST_RECENT_FIRST, SORT_ORDER_SOCIAL_AGGREGATION }

public class GooglePlayResult
{
	private GP_GamesStatusCodes _response;
	private string _message;

	public GooglePlayResult(GP_GamesStatusCodes code, string message = "")
	{
		_response = code;
		_message = message;
	}

	public GP_GamesStatusCodes response { get { return _response; } }
	public string message { get { return _message; } }
	public bool isSuccess { get { return _response == GP_GamesStatusCodes.STATUS_OK; } }
}

public class GooglePlayConnectionResult
{
	public GooglePlayConnectionResult(bool success) { IsSuccess = success; }
	public bool IsSuccess { get; private set; }
}

public class AndroidActivityResult
{
	public AndroidActivityResult(AdroidActivityResultCodes code) { this.code = code; }
	public AdroidActivityResultCodes code { get; private set; }
}

public class GooglePlayerTemplate
{
	public GooglePlayerTemplate(string playerId, string name)
	{
		this.playerId = playerId;
		this.name = name;
		iconImageUrl = "";
		hiResImageUrl = "";
	}

	public string playerId { get; private set; }
	public string name { get; private set; }
	public string iconImageUrl { get; private set; }
	public string hiResImageUrl { get; private set; }
}

public class GPScore
{
	public GPScore(long score, int rank, string playerId)
	{
		this.score = score;
		this.rank = rank;
		this.playerId = playerId;
	}

	public long score { get; private set; }
	public int rank { get; private set; }
	public string playerId { get; private set; }
}

// One leaderboard as loaded by LoadTopScores: the best score of each player in each time span, smaller is better (the scores are challenge times).
public class GPLeaderBoard
{
	private List<ScoreRecord> records;
	private List<string> friends;
	private string me;
	private int maxResults;

	internal GPLeaderBoard(string id, List<ScoreRecord> records, List<string> friends, string me, int maxResults)
	{
		this.id = id;
		this.records = records;
		this.friends = friends;
		this.me = me;
		this.maxResults = maxResults;
	}

	public string id { get; private set; }

	internal static long SpanStart(GPBoardTimeSpan span)
	{
		// Google's daily and weekly boards turn over at midnight Pacific time (PST here); the week starts on Sunday.
		DateTime pst = DateTime.UtcNow.AddHours(-8).Date;
		if (span == GPBoardTimeSpan.ALL_TIME)
			return long.MinValue;
		if (span == GPBoardTimeSpan.WEEK)
			pst = pst.AddDays(-(int)pst.DayOfWeek);
		return new DateTimeOffset(pst.AddHours(8), TimeSpan.Zero).ToUnixTimeMilliseconds();
	}

	internal static ScoreEntry Best(ScoreRecord record, GPBoardTimeSpan span)
	{
		long start = SpanStart(span);
		ScoreEntry best = null;
		foreach (ScoreEntry entry in record.scores)
			if (entry.time >= start && (best == null || entry.score < best.score))
				best = entry;
		return best;
	}

	private List<GPScore> Ranked(GPBoardTimeSpan span, GPCollectionType collection)
	{
		List<KeyValuePair<string, ScoreEntry>> bests = new List<KeyValuePair<string, ScoreEntry>>();
		foreach (ScoreRecord record in records)
		{
			if (collection == GPCollectionType.FRIENDS && record.playerId != me && !friends.Contains(record.playerId))
				continue;
			ScoreEntry best = Best(record, span);
			if (best != null)
				bests.Add(new KeyValuePair<string, ScoreEntry>(record.playerId, best));
		}
		bests.Sort((a, b) => a.Value.score != b.Value.score ? a.Value.score.CompareTo(b.Value.score) : a.Value.time.CompareTo(b.Value.time));
		List<GPScore> ranked = new List<GPScore>();
		for (int i = 0; i < bests.Count; i++)
			ranked.Add(new GPScore(bests[i].Value.score, i + 1, bests[i].Key));
		return ranked;
	}

	public List<GPScore> GetScoresList(GPBoardTimeSpan timeSpan, GPCollectionType collection)
	{
		List<GPScore> ranked = Ranked(timeSpan, collection);
		return ranked.GetRange(0, Math.Min(maxResults, ranked.Count));
	}

	public GPScore GetScore(int rank, GPBoardTimeSpan timeSpan, GPCollectionType collection)
	{
		List<GPScore> ranked = Ranked(timeSpan, collection);
		if (rank < 1 || rank > ranked.Count)
			return null;
		GPScore score = ranked[rank - 1];
		return rank <= maxResults || score.playerId == me ? score : null;
	}

	public GPScore GetCurrentPlayerScore(GPBoardTimeSpan timeSpan, GPCollectionType collection)
	{
		return Ranked(timeSpan, collection).Find(s => s.playerId == me);
	}
}

public class GP_Participant : IComparable<GP_Participant>
{
	private string status;

	public GP_Participant(string uid, string playerUid, string status, string hiResImg, string iconImg, string displayName)
	{
		id = uid;
		playerId = playerUid;
		this.status = status;
		HiResImageUrl = hiResImg;
		DisplayName = displayName;
	}

	public string id { get; private set; }
	public string playerId { get; private set; }
	public string HiResImageUrl { get; private set; }
	public string DisplayName { get; private set; }

	public int CompareTo(GP_Participant other)
	{
		return string.CompareOrdinal(id, other == null ? null : other.id);
	}

	public override string ToString()
	{
		return id + " (" + playerId + ", " + DisplayName + ", " + status + ")";
	}
}

public class GP_ParticipantResult
{
	public GP_ParticipantResult(string participantId, int result, int placing)
	{
		ParticipantId = participantId;
		Result = result;
		Placing = placing;
	}

	public string ParticipantId { get; private set; }
	public int Result { get; private set; }
	public int Placing { get; private set; }
}

public class GP_Invite
{
	public string Id;
	public GP_InvitationType InvitationType;
	public GP_Participant Participant;
	public int Variant;
	public long CreationTimestamp;

	public override string ToString()
	{
		return Id + " " + InvitationType + " from " + Participant;
	}
}

public class GP_RTM_Network_Package
{
	public GP_RTM_Network_Package(string participantId, byte[] buffer)
	{
		this.participantId = participantId;
		this.buffer = buffer;
	}

	public string participantId { get; private set; }
	public byte[] buffer { get; private set; }
}

public class GP_RTM_Room
{
	public GP_RTM_Room()
	{
		id = string.Empty;
		status = GP_RTM_RoomStatus.ROOM_VARIANT_DEFAULT;
		participants = new List<GP_Participant>();
	}

	public string id { get; internal set; }
	public long creationTimestamp { get; internal set; }
	public GP_RTM_RoomStatus status { get; internal set; }
	public List<GP_Participant> participants { get; internal set; }
}

public class GP_SnapshotMeta
{
	internal GP_SnapshotMeta(SnapshotRecord record)
	{
		Title = record.title;
		Description = record.description;
		CoverImageUrl = record.coverImageUrl;
		LastModifiedTimestamp = record.lastModified;
		TotalPlayedTime = record.playedTime;
	}

	public string Title { get; private set; }
	public string Description { get; private set; }
	public string CoverImageUrl { get; private set; }
	public long LastModifiedTimestamp { get; private set; }
	public long TotalPlayedTime { get; private set; }
}

public class GP_Snapshot
{
	internal GP_Snapshot(SnapshotRecord record)
	{
		meta = new GP_SnapshotMeta(record);
		bytes = record.data ?? new byte[0];
	}

	public GP_SnapshotMeta meta { get; private set; }
	public byte[] bytes { get; private set; }
}

public class GP_SnapshotConflict
{
	public GP_Snapshot Snapshot { get; private set; }
	public GP_Snapshot ConflictingSnapshot { get; private set; }

	public void Resolve(GP_Snapshot snapshot)
	{
		GooglePlaySavedGamesManager.instance.CreateNewSnapshot(snapshot.meta.Title, snapshot.meta.Description, null, snapshot.bytes, snapshot.meta.TotalPlayedTime);
	}
}

public class GP_SpanshotLoadResult : GooglePlayResult
{
	public GP_SpanshotLoadResult(GP_GamesStatusCodes code, string message, GP_Snapshot snapshot) : base(code, message)
	{
		Snapshot = snapshot;
	}

	public GP_Snapshot Snapshot { get; private set; }
}

public class GP_TBM_Match
{
	internal GP_TBM_Match(MatchRecord record, string me)
	{
		Id = record.id;
		LastUpdatedTimestamp = record.updated;
		Data = record.data ?? new byte[0];
		Participants = record.participants.ConvertAll(GooglePlayStore.ToParticipant);
		// MATCH_STATUS_EXPIRED is never produced in this stub, unlike the Play Games service,
		// which expires a match when a participant does not take their turn in time.
		Status = record.status == "COMPLETE" ? GP_TBM_MatchStatus.MATCH_STATUS_COMPLETE : record.status == "CANCELED" ? GP_TBM_MatchStatus.MATCH_STATUS_CANCELED : record.status == "AUTO_MATCHING" ? GP_TBM_MatchStatus.MATCH_STATUS_AUTO_MATCHING : GP_TBM_MatchStatus.MATCH_STATUS_ACTIVE;
		ParticipantRecord mine = record.participants.Find(p => p.playerId == me);
		if (Status == GP_TBM_MatchStatus.MATCH_STATUS_COMPLETE || Status == GP_TBM_MatchStatus.MATCH_STATUS_CANCELED)
			TurnStatus = GP_TBM_MatchTurnStatus.MATCH_TURN_STATUS_COMPLETE;
		else if (mine != null && mine.status == "INVITED")
			TurnStatus = GP_TBM_MatchTurnStatus.MATCH_TURN_STATUS_INVITED;
		else if (mine != null && record.pending == mine.id)
			TurnStatus = GP_TBM_MatchTurnStatus.MATCH_TURN_STATUS_MY_TURN;
		else
			TurnStatus = GP_TBM_MatchTurnStatus.MATCH_TURN_STATUS_THEIR_TURN;
	}

	public string Id { get; private set; }
	public GP_TBM_MatchStatus Status { get; private set; }
	public GP_TBM_MatchTurnStatus TurnStatus { get; private set; }
	public List<GP_Participant> Participants { get; private set; }
	public byte[] Data { get; private set; }
	public long LastUpdatedTimestamp { get; private set; }

	public override string ToString()
	{
		return Id + " " + Status + " " + TurnStatus + " (" + Data.Length + " bytes)";
	}
}

public class GP_TBM_MatchInitiatedResult : GooglePlayResult
{
	public GP_TBM_MatchInitiatedResult(GP_GamesStatusCodes code, GP_TBM_Match match) : base(code)
	{
		Match = match;
	}

	public GP_TBM_Match Match { get; private set; }
}

public class GP_TBM_UpdateMatchResult : GooglePlayResult
{
	public GP_TBM_UpdateMatchResult(GP_GamesStatusCodes code, GP_TBM_Match match) : base(code)
	{
		Match = match;
	}

	public GP_TBM_Match Match { get; private set; }
}

public class GP_TBM_LoadMatchesResult : GooglePlayResult
{
	public GP_TBM_LoadMatchesResult(GP_GamesStatusCodes code, Dictionary<string, GP_TBM_Match> matches) : base(code)
	{
		LoadedMatches = matches;
	}

	public Dictionary<string, GP_TBM_Match> LoadedMatches { get; private set; }
}

public class LocalNotificationTemplate
{
	public LocalNotificationTemplate(int id)
	{
		this.id = id;
	}

	public int id { get; private set; }
}
