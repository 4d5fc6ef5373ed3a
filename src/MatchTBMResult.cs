/*
 * Extends MatchResult with a MultiplayerTBMFinalPackage; the other fields go to the base
 * constructor, so this result also starts unseen.
 */
using UnityEngine;

public class MatchTBMResult : MatchResult
{
    public MultiplayerTBMFinalPackage TBMFinalPackage;

    public MatchTBMResult(GameState.GameType gameType, MultiplayerInitPackage multiplayerInitPackage, string matchId, GameState.WinLose result, long timestamp, MultiplayerTBMFinalPackage multiplayerTBMFinalPackage) : base(gameType, multiplayerInitPackage, matchId, result, timestamp)
    {
        this.TBMFinalPackage = multiplayerTBMFinalPackage;
    }
}
