/*
 * Holds one match's outcome: opponent init package, match id, win or lose result, game type and
 * timestamp; each new result starts with IsResultSeen false.
 */
using UnityEngine;

public class MatchResult
{
    public MultiplayerInitPackage OtherPlayer;

    public string MatchId;

    public GameState.WinLose Result;

    public GameState.GameType MatchType;

    public long Timestamp;

    public bool IsResultSeen;

    public MatchResult(GameState.GameType gameType, MultiplayerInitPackage otherPlayer, string matchId, GameState.WinLose result, long timestamp)
    {
        this.OtherPlayer = otherPlayer;
        this.MatchType = gameType;
        this.MatchId = matchId;
        this.Result = result;
        this.Timestamp = timestamp;
        this.IsResultSeen = false;
    }
}
