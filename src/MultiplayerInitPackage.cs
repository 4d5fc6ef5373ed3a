/*
 * Holds one player's identity and standing (team, level, avatar URL, id, name and a random number)
 * and converts it to and from a flat JSON object. GetJSON and ParseJSON map each field to a fixed
 * key. SerializeJSON and DeserializeJSON wrap that JSON as UTF-8 bytes for sending. The TBM
 * packages nest an instance under their "playerData" key and call its GetJSON and ParseJSON
 * directly.
 */
using System;
using System.Text;
using UnityEngine;

public class MultiplayerInitPackage
{
    public GameState.Team CurrentTeam;
    public int CurrentLevel;
    public string AvatarUrl;
    public string PlayerId;
    public string PlayerName;
    public int RandomHash;

    public MultiplayerInitPackage()
    {
        Reset();
    }

    public MultiplayerInitPackage(string playerId, string playerName,string avatarUrl, int currentLevel, GameState.Team team)
    {
        Reset();
        PlayerId = playerId;
        PlayerName =  playerName;
        // Only this constructor passes the URL through Helpers.CorrectHighResURL; a URL read by
        // ParseJSON is stored exactly as received.
        AvatarUrl = Helpers.CorrectHighResURL(avatarUrl);
        CurrentLevel = currentLevel;
        CurrentTeam = team;
    }

    public JSONObject GetJSON()
    {
        JSONObject data = new JSONObject();
        data.AddField("currentLevel", CurrentLevel);
        data.AddField("currentTeam", (int)CurrentTeam);
        data.AddField("avatarUrl", AvatarUrl);
        data.AddField("playerId", PlayerId);
        data.AddField("playerName", PlayerName);
        // RandomHash travels as a string rather than a JSON number, so ParseJSON must read it as
        // text and convert it with int.Parse.
        data.AddField("randomHash", RandomHash.ToString());
        return data;
    }

    public void ParseJSON(JSONObject jsonData)
    {
        jsonData.GetField(ref CurrentLevel, "currentLevel");
        int currentTeamTmp = 0;
        jsonData.GetField(ref currentTeamTmp, "currentTeam");
        CurrentTeam = (GameState.Team) currentTeamTmp;
        jsonData.GetField(ref AvatarUrl, "avatarUrl");
        jsonData.GetField(ref PlayerId, "playerId");
        jsonData.GetField(ref PlayerName, "playerName");
        string randomHashData = "0";
        jsonData.GetField(ref randomHashData, "randomHash");
        // int.Parse throws FormatException if the received text is not a whole number within int
        // range.
        RandomHash = int.Parse(randomHashData);
    }

    public byte[] SerializeJSON()
    {
        return Encoding.UTF8.GetBytes(GetJSON().ToString());
    }

    public MultiplayerInitPackage DeserializeJSON(byte[] data)
    {
        // Reset runs first so no value from an earlier message stays in this reused instance,
        // which is then returned itself.
        Reset();

        JSONObject jsonData = new JSONObject(Encoding.UTF8.GetString(data), -2, false, false);
        if (jsonData == null)
        {
            return null;
        }
        ParseJSON(jsonData);
        return this;
    }

    public override string ToString()
    {
        return Encoding.UTF8.GetString(SerializeJSON());
    }

    private void Reset()
    {
        CurrentTeam = GameState.Team.None;
        CurrentLevel = 1;
        AvatarUrl = string.Empty;
        PlayerId = "-1";
        PlayerName = string.Empty;
        // The seed is the clock's tick count truncated to int; Next(1, 20000) yields 1 to 19999,
        // since its upper bound is exclusive.
        System.Random rnd =  new System.Random((int)DateTime.Now.Ticks);
        RandomHash = rnd.Next(1,20000);
    }
}
