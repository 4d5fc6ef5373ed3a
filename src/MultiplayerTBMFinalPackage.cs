/*
 * Packs everything one side reports at the end of a turn-based match: the player's
 * MultiplayerInitPackage, a MultiplayerResultPackage, the win/lose outcome, both scores, and four
 * timelines of moves and power-up uses, one pair for each player. GetJSON nests the two
 * sub-packages under "playerData" and "resultData" and writes each timeline as an array of small
 * objects. ParseJSON reads them back into the existing sub-objects and lists. DeserializeJSON
 * calls Reset before ParseJSON so every member exists and nothing from an earlier message leaks
 * into this instance.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Object that is sent to for the other user with the result of the game.
/// Shouldn't be used by the one that starts the match.
/// </summary>
public class MultiplayerTBMFinalPackage
{
    public MultiplayerInitPackage PlayerData;
    public MultiplayerResultPackage ResultPackage;
    public GameState.WinLose WinLoseResult;
    public int ScorePlayer;
    public int ScoreOtherPlayer;
    /// <summary>
    /// In the move lists each entry pairs a time (First) with an animal weight (Second); the two
    /// power-up lists pair a time with a power-up value.
    /// </summary>
    public List<Tuple<int, int>> TimeAnimalWasMovedByPlayer;
    public List<Tuple<int, int>> TimeAnimalWasMovedByOtherPlayer;
    public List<Tuple<int, int>> TimePowerUpUsedByPlayer;
    public List<Tuple<int, int>> TimePowerUpUsedByOtherPlayer;

    public MultiplayerTBMFinalPackage()
    {
        Reset();
    }

    /// <summary>
    /// Stores the given sub-packages and lists by reference, not as copies, so a later ParseJSON on
    /// this instance clears and refills the caller's lists. None may be null, because GetJSON reads
    /// every one of them.
    /// </summary>
    public MultiplayerTBMFinalPackage(MultiplayerInitPackage playerData, MultiplayerResultPackage resultPackage, GameState.WinLose winLoseResult, int scorePlayer, int scoreOtherPlayer, 
        List<Tuple<int, int>> timeAnimalWasMovedByPlayer, List<Tuple<int, int>> timeAnimalWasMovedByOtherPlayer, List<Tuple<int, int>> timePowerUpUsedByPlayer, List<Tuple<int, int>> timePowerUpUsedByOtherPlayer)
    {
        PlayerData = playerData;
        ResultPackage = resultPackage;
        WinLoseResult = winLoseResult;
        ScorePlayer = scorePlayer;
        ScoreOtherPlayer = scoreOtherPlayer;
        TimeAnimalWasMovedByPlayer = timeAnimalWasMovedByPlayer;
        TimeAnimalWasMovedByOtherPlayer = timeAnimalWasMovedByOtherPlayer;
        TimePowerUpUsedByPlayer = timePowerUpUsedByPlayer;
        TimePowerUpUsedByOtherPlayer = timePowerUpUsedByOtherPlayer;
    }

    public JSONObject GetJSON()
    {
        JSONObject data = new JSONObject();
        // Sub-packages are nested as JSON objects rather than strings, so the receiver fetches
        // them with GetField and hands them to their own ParseJSON.
        data.AddField("playerData", PlayerData.GetJSON());
        data.AddField("resultData", ResultPackage.GetJSON());
        data.AddField("winLoseResult", (int)WinLoseResult);
        data.AddField("scorePlayer", ScorePlayer);
        data.AddField("scoreOtherPlayer", ScoreOtherPlayer);

        // Each tuple becomes an object with keys "time" and "animalWeight", kept in list order;
        // for example (12, 3) is written with time 12 and animalWeight 3.
        JSONObject animalMovedArray = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Tuple<int, int> entry in TimeAnimalWasMovedByPlayer)
        {
            JSONObject timeData = new JSONObject();
            timeData.AddField("time", entry.First);
            timeData.AddField("animalWeight", entry.Second);
            animalMovedArray.Add(timeData);
        }
        data.AddField("timeAnimalWasMovedByPlayer", animalMovedArray);

        JSONObject animalMovedOtherPlayerArray = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Tuple<int, int> entry in TimeAnimalWasMovedByOtherPlayer)
        {
            JSONObject timeData = new JSONObject();
            timeData.AddField("time", entry.First);
            timeData.AddField("animalWeight", entry.Second);
            animalMovedOtherPlayerArray.Add(timeData);
        }
        data.AddField("timeAnimalWasMovedByOtherPlayer", animalMovedOtherPlayerArray);

        // Power-up entries use the key "powerUp" for Second instead of "animalWeight", and
        // ParseJSON reads the same keys back.
        JSONObject powerUpUsedArray = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Tuple<int, int> entry in TimePowerUpUsedByPlayer)
        {
            JSONObject timeData = new JSONObject();
            timeData.AddField("time", entry.First);
            timeData.AddField("powerUp", entry.Second);
            powerUpUsedArray.Add(timeData);
        }
        data.AddField("timePowerUpUsedByPlayer", powerUpUsedArray);

        JSONObject powerUpUsedOtherPlayerArray = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Tuple<int, int> entry in TimePowerUpUsedByOtherPlayer)
        {
            JSONObject timeData = new JSONObject();
            timeData.AddField("time", entry.First);
            timeData.AddField("powerUp", entry.Second);
            powerUpUsedOtherPlayerArray.Add(timeData);
        }
        data.AddField("timePowerUpUsedByOtherPlayer", powerUpUsedOtherPlayerArray);

        return data;
    }

    public void ParseJSON(JSONObject jsonData)
    {
        jsonData.GetField(ref ScorePlayer, "scorePlayer");
        jsonData.GetField(ref ScoreOtherPlayer, "scoreOtherPlayer");
        // Sub-packages are parsed in place only when their key exists, so PlayerData and
        // ResultPackage must already be non-null, as Reset or the constructor leaves them.
        JSONObject playerDataObj = jsonData.GetField("playerData");
        if (playerDataObj != null)
        {
            PlayerData.ParseJSON(playerDataObj);
        }
        JSONObject resultDataObj = jsonData.GetField("resultData");
        if (resultDataObj != null)
        {
            ResultPackage.ParseJSON(resultDataObj);
        }
        // The outcome arrives as the enum's integer value and is cast back here, mirroring the
        // (int) cast in GetJSON.
        int tmpWinLoseResult = 0;
        jsonData.GetField(ref tmpWinLoseResult, "winLoseResult");
        WinLoseResult = (GameState.WinLose)tmpWinLoseResult;
        // Clearing comes before the key check, so a missing or non-array timeline leaves the list
        // empty instead of keeping old entries.
        TimeAnimalWasMovedByPlayer.Clear();
        JSONObject animalWasMovedByPlayerObj = jsonData.GetField("timeAnimalWasMovedByPlayer");
        if (animalWasMovedByPlayerObj != null && animalWasMovedByPlayerObj.IsArray)
        {
            foreach (JSONObject timeObj in animalWasMovedByPlayerObj.list)
            {
                // Each element's time and weight start at 0 before being read from that element.
                int time = 0;
                int animalWeight = 0;
                timeObj.GetField(ref time, "time");
                timeObj.GetField(ref animalWeight, "animalWeight");
                TimeAnimalWasMovedByPlayer.Add(new Tuple<int, int>(time, animalWeight));
            }
        }

        TimeAnimalWasMovedByOtherPlayer.Clear();
        JSONObject animalWasMovedByOtherPlayerObj = jsonData.GetField("timeAnimalWasMovedByOtherPlayer");
        if (animalWasMovedByOtherPlayerObj != null && animalWasMovedByOtherPlayerObj.IsArray)
        {
            foreach (JSONObject timeObj in animalWasMovedByOtherPlayerObj.list)
            {
                int time = 0;
                int animalWeight = 0;
                timeObj.GetField(ref time, "time");
                timeObj.GetField(ref animalWeight, "animalWeight");
                TimeAnimalWasMovedByOtherPlayer.Add(new Tuple<int, int>(time, animalWeight));
            }
        }

        TimePowerUpUsedByPlayer.Clear();
        JSONObject powerUpUsedByPlayerObj = jsonData.GetField("timePowerUpUsedByPlayer");
        if (powerUpUsedByPlayerObj != null && powerUpUsedByPlayerObj.IsArray)
        {
            foreach (JSONObject timeObj in powerUpUsedByPlayerObj.list)
            {
                int time = 0;
                int powerUp = 0;
                timeObj.GetField(ref time, "time");
                timeObj.GetField(ref powerUp, "powerUp");
                TimePowerUpUsedByPlayer.Add(new Tuple<int, int>(time, powerUp));
            }
        }

        TimePowerUpUsedByOtherPlayer.Clear();
        JSONObject powerUpUsedByOtherPlayerObj = jsonData.GetField("timePowerUpUsedByOtherPlayer");
        if (powerUpUsedByOtherPlayerObj != null && powerUpUsedByOtherPlayerObj.IsArray)
        {
            foreach (JSONObject timeObj in powerUpUsedByOtherPlayerObj.list)
            {
                int time = 0;
                int powerUp = 0;
                timeObj.GetField(ref time, "time");
                timeObj.GetField(ref powerUp, "powerUp");
                TimePowerUpUsedByOtherPlayer.Add(new Tuple<int, int>(time, powerUp));
            }
        }
    }

    public byte[] SerializeJSON()
    {
        return Encoding.UTF8.GetBytes(GetJSON().ToString());
    }

    public MultiplayerTBMFinalPackage DeserializeJSON(byte[] data)
    {
        // Reset replaces every member with fresh objects, so ParseJSON never writes into lists or
        // sub-packages a caller still holds.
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
        // Decoding the UTF-8 bytes gives back the same JSON text that SerializeJSON sends, so
        // logged output matches the wire form.
        return Encoding.UTF8.GetString(SerializeJSON());
    }

    private void Reset()
    {
        // WinLose defaults to Tie and both scores to 0; the four lists start empty, not null,
        // which ParseJSON's Clear calls rely on.
        PlayerData = new MultiplayerInitPackage();
        ResultPackage = new MultiplayerResultPackage();
        WinLoseResult = GameState.WinLose.Tie;
        ScorePlayer = 0;
        ScoreOtherPlayer = 0;
        TimeAnimalWasMovedByPlayer = new List<Tuple<int, int>>();
        TimeAnimalWasMovedByOtherPlayer = new List<Tuple<int, int>>();
        TimePowerUpUsedByPlayer = new List<Tuple<int, int>>();
        TimePowerUpUsedByOtherPlayer = new List<Tuple<int, int>>();
    }
}
