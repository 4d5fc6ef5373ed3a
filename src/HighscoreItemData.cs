/*
 * Holds one leaderboard row's rank, score, player name and avatar URL, normalising the URL through
 * Helpers.CorrectHighResURL when constructed.
 */
using UnityEngine;

public class HighscoreItemData {
    public long Rank;
    public long Score;

    public string PlayerName;
    public string AvatarURL;

    public HighscoreItemData(long rank, long score, string playerName, string avatarURL)
    {
        this.Rank = rank;
        this.Score = score;

        this.PlayerName = playerName;
        this.AvatarURL = Helpers.CorrectHighResURL(avatarURL);
    }

}
