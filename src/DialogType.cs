/// <summary>
/// What DialogManager's match dialog shows: an invitation sent or received, or the score against
/// an opponent from a history row.
/// </summary>
public enum DialogType
{
	ChallengeSend,
	ChallengeReceive,
	RealTimeMatchSend,
	RealTimeMatchReceive,
	MatchScoreDialog,
	BattleMatchScoreDialog
}
