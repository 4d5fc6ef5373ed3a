/*
 * Fills one row of the daily highscore list from a HighscoreItemData. ParseHighscoreData writes
 * the rank, a challenge time, the first name and a localized title built from a level and team
 * that Helpers derives from the score. It also sets a team-dependent avatar background and starts
 * a coroutine that loads the avatar, then SetColorDependingOnRank styles the row. The data and
 * manager are kept so ActionShowTotemOfSelectedItem can hand the item back to HighscoreManager.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class DailyHighscoreFiledsHolder : MonoBehaviour {
    [SerializeField]
    private Sprite FirstBackgroundTexture;
    [SerializeField]
    private Sprite SecondBackgroundTexture;
    [SerializeField]
    private Sprite ThirdBackgroundTexture;
    [SerializeField]
    private Sprite DefaultBackgroundTexture;

    [SerializeField]
    private Text Rank;
    [SerializeField]
    private Text Score;

    [SerializeField]
    private Text PlayerName;
    [SerializeField]
    private Text NickName;

    [SerializeField]
    private Image Avatar;
    [SerializeField]
    private Image avatarBackground;
    [SerializeField]
    private GameObject Crown;

    [SerializeField]
    private Sprite avatarBackgroundNativeSprite;
	[SerializeField]
	private Sprite avatarBackgroundMayaSprite;

    private HighscoreManager highscoreManager;
    private HighscoreItemData highscoreItemData;

    private Color32 firstRankColor = new Color32(29, 43, 105, 255);
    private Color32 secondRankColor = new Color32(77, 128, 0, 255);
    private Color32 thirdRankColor = new Color32(179, 95, 0, 255);
    private Color32 defaultRankColor = new Color32(145, 41, 0, 255);

    public void ParseHighscoreData(HighscoreItemData data, HighscoreManager manager)
    {
        highscoreManager = manager;
        highscoreItemData = data;

        Rank.text = data.Rank + ".";
        int time = 0;

        // Scores below 100000 get time 600, and a time of 600 from either branch is shown as "-";
        // any other time, say 42, shows as "42 s".
        if (data.Score < 100000)
        {
            time = 600;
        }
        else
        {
            time = Helpers.GetChallengeTimeOfHighscore(data.Score);
        }

        if (time == 600)
        {
            Score.text = "-";
        }
        else
        {
            Score.text = time + " s";
        }
        // Keeps only the text before the first space.
        PlayerName.text = data.PlayerName.Split(' ')[0];

        var level = Helpers.GetLevelOfHighscore(data.Score);

		// The team is derived from the score divided by 10, while the level comes from the whole
		// score.
		var team = Helpers.GetTeamOfHighscore(data.Score / 10L);

		DebugController.Log("highscore: " + data.Score + " playerLevel: " + level + " playerTeam: " + (GameState.Team)team + " string: "
			+ PlayerTitles.PlayerTitle[Mathf.Clamp(level, 0, 5)] + "." + (GameState.Team)Mathf.Clamp(team, 1, 2));

		// The key is a title clamped to index 0 to 5, a dot, and a team clamped to 1 or 2, so a
		// level of 7 and team 0 use PlayerTitle[5] and the team with value 1.
		NickName.text = ScriptLocalization.Get(PlayerTitles.PlayerTitle[Mathf.Clamp(level, 0, 5)]
			+ "." + (GameState.Team)Mathf.Clamp(team, 1, 2), false);

		// Only team 1 gets the Maya background; any other value gets the Native one.
		if (team == 1)
        {
			this.avatarBackground.sprite = avatarBackgroundMayaSprite;
        }
        else
        {
            this.avatarBackground.sprite = avatarBackgroundNativeSprite;
        }

        StartCoroutine(Helpers.LoadImage(Avatar, data.AvatarURL, (GameState.Team)team));

		SetColorDependingOnRank((int)data.Rank);
    }

    private void SetColorDependingOnRank(int rank)
    {
        Color32 rankColor = defaultRankColor;

        switch (rank)
        {
            case 1:
            {
                Crown.SetActive(true);
                GetComponent<Image>().sprite = FirstBackgroundTexture;
                rankColor = firstRankColor;
            }
                break;
            case 2:
            {
                GetComponent<Image>().sprite = SecondBackgroundTexture;
                rankColor = secondRankColor;
            }
                break;
            case 3:
            {
                GetComponent<Image>().sprite = ThirdBackgroundTexture;
                rankColor = thirdRankColor;
            }
                break;

            default:
            {
                GetComponent<Image>().sprite = DefaultBackgroundTexture;
            }
                break;
        }

        // Each of these texts needs an Outline component, or the assignment throws.
        Rank.GetComponent<Outline>().effectColor = rankColor;
        PlayerName.GetComponent<Outline>().effectColor = rankColor;
        NickName.GetComponent<Outline>().effectColor = rankColor;
        this.Score.GetComponent<Outline>().effectColor = rankColor;
    }

    /// <summary>
    /// Needs ParseHighscoreData to have run first so that the manager and item are set.
    /// </summary>
    public void ActionShowTotemOfSelectedItem()
    {
        highscoreManager.OnClickOnHighscoreItem(highscoreItemData);
    }
}
