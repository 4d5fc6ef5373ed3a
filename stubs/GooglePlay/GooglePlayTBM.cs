// Stand-in for Stan's GooglePlayTBM: turn-based matches kept as files in the data folder (matches/<id>.json); turns hand the match and its data to the other player.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePlayTBM : GooglePlayService<GooglePlayTBM>
{
	public static Action<AndroidActivityResult> ActionMatchCreationCanceled = delegate { };
	public static Action<GP_TBM_LoadMatchesResult> ActionMatchesResultLoaded = delegate { };
	public static Action<GP_TBM_MatchInitiatedResult> ActionMatchInitiated = delegate { };
	public static Action<GP_TBM_UpdateMatchResult> ActionMatchUpdated = delegate { };

	private bool listening;
	private Dictionary<string, long> seen = new Dictionary<string, long>();

	private static string MyPid { get { return "p_" + GooglePlayStore.Me; } }

	private static string MatchPath(string id)
	{
		return GooglePlayStore.File(GooglePlayStore.Dir("matches"), id);
	}

	private static GP_TBM_Match ToMatch(MatchRecord record)
	{
		return new GP_TBM_Match(record, GooglePlayStore.Me);
	}

	private static List<MatchRecord> MyMatches()
	{
		List<MatchRecord> list = GooglePlayStore.ReadAll<MatchRecord>(GooglePlayStore.Dir("matches")).FindAll(m => m.participants.Exists(p => p.playerId == GooglePlayStore.Me && (p.status == "JOINED" || p.status == "FINISHED")));
		list.Sort((a, b) => b.updated.CompareTo(a.updated));
		return list;
	}

	public void CreateMatch(int minPlayers, int maxPlayers, string[] playersIds)
	{
		if (!GooglePlayStore.SignedIn)
		{
			GooglePlayStore.Log("CreateMatch: not signed in");
			Later(() => ActionMatchInitiated(new GP_TBM_MatchInitiatedResult(GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED, null)));
			return;
		}
		List<string> invited = new List<string>();
		foreach (string id in playersIds ?? new string[0])
			if (!string.IsNullOrEmpty(id) && id != GooglePlayStore.Me && !invited.Contains(id))
				invited.Add(id);
		MatchRecord match = null;
		bool joined = false;
		using (GooglePlayStore.Lock())
		{
			// Auto-match: take the oldest match whose first turn is waiting for an opponent.
			if (invited.Count == 0)
				foreach (MatchRecord m in GooglePlayStore.ReadAll<MatchRecord>(GooglePlayStore.Dir("matches")))
					if (m.status == "AUTO_MATCHING" && m.autoMatch && !m.participants.Exists(p => p.playerId == GooglePlayStore.Me) && (match == null || m.updated < match.updated))
						match = m;
			if (match != null)
			{
				joined = true;
				match.participants.Add(GooglePlayStore.Participant(GooglePlayStore.Me, "JOINED"));
				match.autoMatch = false;
				match.status = "ACTIVE";
				match.pending = MyPid;
			}
			else
			{
				match = new MatchRecord { id = GooglePlayStore.NewId("match-"), status = "ACTIVE", created = GooglePlayStore.Now, autoMatch = invited.Count == 0, pending = MyPid };
				match.participants.Add(GooglePlayStore.Participant(GooglePlayStore.Me, "JOINED"));
				foreach (string id in invited)
					match.participants.Add(GooglePlayStore.Participant(id, "INVITED"));
			}
			match.updated = GooglePlayStore.Now;
			match.participants.Sort((a, b) => string.CompareOrdinal(a.id, b.id));
			GooglePlayStore.Write(MatchPath(match.id), match);
		}
		seen[match.id] = match.updated;
		if (joined)
			GooglePlayStore.Log(GooglePlayStore.Me + " was matched into match " + match.id + " of " + match.participants.Find(p => p.playerId != GooglePlayStore.Me).playerId);
		else
			GooglePlayStore.Log(GooglePlayStore.Me + " created match " + match.id + " with " + (invited.Count == 0 ? "an auto-matched opponent" : string.Join(", ", invited)));
		GP_TBM_Match result = ToMatch(match);
		Later(() => ActionMatchInitiated(new GP_TBM_MatchInitiatedResult(GP_GamesStatusCodes.STATUS_OK, result)));
	}

	public void StartSelectOpponentsView(int minPlayers, int maxPlayers, bool allowAutomatch)
	{
		// The plug-in's opponent picker: here it picks the first other player known to the server.
		string other = GooglePlayStore.SignedIn ? GooglePlayStore.FirstOtherPlayer() : null;
		if (other != null)
		{
			GooglePlayStore.Log("select opponents: picked " + other + " (" + GooglePlayStore.NameOf(other) + ")");
			CreateMatch(minPlayers, maxPlayers, new string[] { other });
		}
		else if (allowAutomatch && GooglePlayStore.SignedIn)
		{
			GooglePlayStore.Log("select opponents: no player to pick, auto-match");
			CreateMatch(minPlayers, maxPlayers, null);
		}
		else
		{
			GooglePlayStore.Log("select opponents: closed");
			Later(() => ActionMatchCreationCanceled(new AndroidActivityResult(AdroidActivityResultCodes.RESULT_CANCELED)));
		}
	}

	/// <summary>
	/// The results argument is not stored anywhere here, unlike the Play Games takeTurn, which
	/// records the given participant results with the turn.
	/// </summary>
	public void TakeTrun(string matchId, byte[] matchData, string pendingParticipantId, params GP_ParticipantResult[] results)
	{
		MatchRecord match;
		string error = null;
		using (GooglePlayStore.Lock())
		{
			match = GooglePlayStore.Read<MatchRecord>(MatchPath(matchId));
			if (match == null)
				error = "no such match";
			else if (match.status != "ACTIVE" || match.pending != MyPid)
				error = "not " + GooglePlayStore.Me + "'s turn";
			else
			{
				match.data = matchData ?? new byte[0];
				match.updated = GooglePlayStore.Now;
				ParticipantRecord next = match.participants.Find(p => p.id == pendingParticipantId);
				match.pending = next == null ? null : next.id;
				if (next == null && match.autoMatch)
					match.status = "AUTO_MATCHING";
				if (next != null && next.status == "INVITED")
				{
					// The invited player hears of the match once it is their turn.
					InvitationRecord invitation = new InvitationRecord { id = GooglePlayStore.NewId("inv-"), type = "TURN_BASED", from = GooglePlayStore.Me, fromName = GooglePlayStore.MyName, fromParticipant = MyPid, to = next.playerId, target = match.id, created = GooglePlayStore.Now };
					GooglePlayStore.Write(GooglePlayStore.InvitationPath(invitation.id), invitation);
				}
				GooglePlayStore.Write(MatchPath(matchId), match);
			}
		}
		if (error != null)
		{
			GooglePlayStore.Log("turn in match " + matchId + " not taken: " + error);
			return;
		}
		seen[matchId] = match.updated;
		GooglePlayStore.Log(GooglePlayStore.Me + " took a turn in match " + matchId + " (" + match.data.Length + " bytes), next: " + (match.pending ?? "an auto-matched opponent"));
	}

	public void FinishMatch(string matchId, byte[] matchData, params GP_ParticipantResult[] results)
	{
		MatchRecord match;
		string error = null;
		using (GooglePlayStore.Lock())
		{
			match = GooglePlayStore.Read<MatchRecord>(MatchPath(matchId));
			if (match == null)
				error = "no such match";
			else if (match.status != "ACTIVE")
				error = "the match is " + match.status;
			else
			{
				match.data = matchData ?? new byte[0];
				match.status = "COMPLETE";
				match.pending = null;
				match.updated = GooglePlayStore.Now;
				match.results = new List<ResultRecord>();
				foreach (GP_ParticipantResult result in results ?? new GP_ParticipantResult[0])
					match.results.Add(new ResultRecord { participantId = result.ParticipantId, result = result.Result, placing = result.Placing });
				ParticipantRecord mine = match.participants.Find(p => p.playerId == GooglePlayStore.Me);
				if (mine != null)
					mine.status = "FINISHED";
				GooglePlayStore.Write(MatchPath(matchId), match);
			}
		}
		if (error != null)
		{
			GooglePlayStore.Log("match " + matchId + " not finished: " + error);
			return;
		}
		seen[matchId] = match.updated;
		GooglePlayStore.Log(GooglePlayStore.Me + " finished match " + matchId + " (" + string.Join(", ", match.results.ConvertAll(r => r.participantId + " result " + r.result + " place " + r.placing)) + ")");
	}

	public void AcceptInvitation(string invitationId)
	{
		MatchRecord match = null;
		string error = null;
		using (GooglePlayStore.Lock())
		{
			string path = GooglePlayStore.InvitationPath(invitationId);
			InvitationRecord invitation = GooglePlayStore.Read<InvitationRecord>(path);
			if (!GooglePlayStore.SignedIn || invitation == null || invitation.type != "TURN_BASED" || invitation.to != GooglePlayStore.Me)
				error = GooglePlayStore.SignedIn ? "no such invitation" : "not signed in";
			else
			{
				GooglePlayStore.Delete(path);
				match = GooglePlayStore.Read<MatchRecord>(MatchPath(invitation.target));
				if (match == null || match.status != "ACTIVE")
				{
					error = "the match is over";
					match = null;
				}
				else
				{
					ParticipantRecord mine = match.participants.Find(p => p.playerId == GooglePlayStore.Me);
					if (mine == null)
						match.participants.Add(mine = GooglePlayStore.Participant(GooglePlayStore.Me, "JOINED"));
					mine.status = "JOINED";
					match.updated = GooglePlayStore.Now;
					GooglePlayStore.Write(MatchPath(match.id), match);
				}
			}
		}
		GooglePlayInvitationManager.Handled(invitationId);
		if (match == null)
		{
			GooglePlayStore.Log("invitation " + invitationId + " not accepted: " + error);
			Later(() => ActionMatchInitiated(new GP_TBM_MatchInitiatedResult(GP_GamesStatusCodes.STATUS_MATCH_ERROR_INVALID_MATCH_STATE, null)));
			return;
		}
		seen[match.id] = match.updated;
		GooglePlayStore.Log(GooglePlayStore.Me + " accepted invitation " + invitationId + " to match " + match.id);
		GP_TBM_Match result = ToMatch(match);
		Later(() => ActionMatchInitiated(new GP_TBM_MatchInitiatedResult(GP_GamesStatusCodes.STATUS_OK, result)));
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
				MatchRecord match = GooglePlayStore.Read<MatchRecord>(MatchPath(invitation.target));
				if (match != null)
				{
					ParticipantRecord mine = match.participants.Find(p => p.playerId == GooglePlayStore.Me);
					if (mine != null)
						mine.status = "DECLINED";
					match.status = "CANCELED";
					match.pending = null;
					match.updated = GooglePlayStore.Now;
					GooglePlayStore.Write(MatchPath(match.id), match);
				}
			}
		}
		GooglePlayInvitationManager.Handled(invitationId);
		GooglePlayStore.Log(GooglePlayStore.Me + " declined invitation " + invitationId);
	}

	/// <summary>
	/// sortOrder is ignored: the list always comes in MyMatches order, most recently updated first,
	/// so SORT_ORDER_SOCIAL_AGGREGATION gives the same order as SORT_ORDER_MOST_RECENT_FIRST,
	/// unlike the Play Games service.
	/// </summary>
	public void LoadAllMatchesInfo(GP_TBM_MatchesSortOrder sortOrder)
	{
		Later(() =>
		{
			Dictionary<string, GP_TBM_Match> matches = new Dictionary<string, GP_TBM_Match>();
			if (!GooglePlayStore.SignedIn)
			{
				ActionMatchesResultLoaded(new GP_TBM_LoadMatchesResult(GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED, matches));
				return;
			}
			foreach (MatchRecord record in MyMatches())
				matches[record.id] = ToMatch(record);
			GooglePlayStore.Log(GooglePlayStore.Me + " has " + matches.Count + " turn-based match(es)");
			ActionMatchesResultLoaded(new GP_TBM_LoadMatchesResult(GP_GamesStatusCodes.STATUS_OK, matches));
		});
	}

	public void RegisterMatchUpdateListener()
	{
		listening = true;
		if (GooglePlayStore.SignedIn)
			foreach (MatchRecord record in MyMatches())
				seen[record.id] = record.updated;
	}

	public void UnregisterMatchUpdateListener()
	{
		listening = false;
	}

	public void ShowInbox()
	{
		// The plug-in's match inbox: here it opens the latest match waiting for this player's turn, else the first turn-based invitation.
		if (GooglePlayStore.SignedIn)
		{
			MatchRecord mine = MyMatches().Find(m => ToMatch(m).TurnStatus == GP_TBM_MatchTurnStatus.MATCH_TURN_STATUS_MY_TURN);
			if (mine != null)
			{
				GooglePlayStore.Log("inbox: picked match " + mine.id);
				GP_TBM_Match result = ToMatch(mine);
				Later(() => ActionMatchInitiated(new GP_TBM_MatchInitiatedResult(GP_GamesStatusCodes.STATUS_OK, result)));
				return;
			}
			InvitationRecord invitation = GooglePlayStore.InvitationsTo(GooglePlayStore.Me).Find(i => i.type == "TURN_BASED");
			if (invitation != null)
			{
				GooglePlayStore.Log("inbox: picked invitation " + invitation.id + " from " + invitation.from);
				AcceptInvitation(invitation.id);
				return;
			}
		}
		GooglePlayStore.Log("inbox: nothing to play, closed");
		Later(() => ActionMatchCreationCanceled(new AndroidActivityResult(AdroidActivityResultCodes.RESULT_CANCELED)));
	}

	protected override void Poll()
	{
		if (!listening || !GooglePlayStore.SignedIn)
			return;
		foreach (MatchRecord record in MyMatches())
		{
			long known;
			if (seen.TryGetValue(record.id, out known) && known == record.updated)
				continue;
			seen[record.id] = record.updated;
			GP_TBM_Match match = ToMatch(record);
			GooglePlayStore.Log("match " + record.id + " updated: " + match.Status + ", " + match.TurnStatus);
			ActionMatchUpdated(new GP_TBM_UpdateMatchResult(GP_GamesStatusCodes.STATUS_OK, match));
		}
	}
}
