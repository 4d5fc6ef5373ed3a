using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player details on the result dialog: for each side the animals placed, the reaction time
/// and, in the time modes, the seconds. The values are kept by SetPlayerDetails and shown when
/// ResultScreenManager animates the detail panels in.
/// </summary>
public class ResultPlayerDetails : MonoBehaviour
{
	public Text LeftTotemCountText;
	public Text RightTotemCountText;
	public Text LeftReactionTimeText;
	public Text RightReactionTimeText;
	public Text LeftTimeText;
	public Text RightTimeText;

	private int leftTotemCount;
	private int rightTotemCount;
	private double leftReactionTime;
	private double rightReactionTime;
	private int leftTime;
	private int rightTime;

	void OnEnable()
	{
		ResultScreenManager.OnResultScreenAnimatePlayerDetails += HandleOnResultScreenAnimatePlayerDetails;
	}

	void OnDisable()
	{
		ResultScreenManager.OnResultScreenAnimatePlayerDetails -= HandleOnResultScreenAnimatePlayerDetails;
	}

	/// <summary>
	/// isPlayersPackage is true when the package was built on this device, so Player* is the local
	/// player on the left; false for the opponent's package of a turn-based result, whose sides
	/// are swapped.
	/// </summary>
	public void SetPlayerDetails(MultiplayerResultPackage resultPackage, bool isPlayersPackage)
	{
		if (isPlayersPackage)
		{
			leftTotemCount = resultPackage.PlayerTotemCount;
			rightTotemCount = resultPackage.OtherPlayerTotemCount;
			leftReactionTime = resultPackage.PlayerReactionTime;
			rightReactionTime = resultPackage.OtherPlayerReactionTime;
			leftTime = resultPackage.PlayerTime;
			rightTime = resultPackage.OtherPlayerTime;
		}
		else
		{
			leftTotemCount = resultPackage.OtherPlayerTotemCount;
			rightTotemCount = resultPackage.PlayerTotemCount;
			leftReactionTime = resultPackage.OtherPlayerReactionTime;
			rightReactionTime = resultPackage.PlayerReactionTime;
			leftTime = resultPackage.OtherPlayerTime;
			rightTime = resultPackage.PlayerTime;
		}
	}

	private void HandleOnResultScreenAnimatePlayerDetails()
	{
		LeftTotemCountText.text = leftTotemCount.ToString();
		RightTotemCountText.text = rightTotemCount.ToString();
		LeftReactionTimeText.text = GetReactionTimeString(leftReactionTime);
		RightReactionTimeText.text = GetReactionTimeString(rightReactionTime);
		LeftTimeText.text = leftTime + " s";
		RightTimeText.text = rightTime + " s";
	}

	// 100 is the package's value for "no reaction time", which a game without a hit also gives.
	private string GetReactionTimeString(double reactionTime)
	{
		if (reactionTime >= 100)
			return "-";

		return reactionTime.ToString("0.00", CultureInfo.InvariantCulture) + " s";
	}
}
