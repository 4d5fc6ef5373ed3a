/*
 * Packs what the starting side of a turn-based match sends to the other side: its
 * MultiplayerInitPackage and MultiplayerResultPackage, a challenger timer score, a seed, and the
 * player's own move and power-up timelines. Unlike the final package, it carries one pair of
 * timelines and no outcome or scores. The shared parts use the same JSON keys and layout as
 * MultiplayerTBMFinalPackage. DeserializeJSON again resets before parsing.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Object that is sent to the other user to start the match
/// TBM = turn-based match
/// </summary>
public class MultiplayerTBMInitPackage
{
    public MultiplayerInitPackage PlayerData;
    public int ChallengerTimerScoreFromOtherPlayer;
    public MultiplayerResultPackage ResultPackage;
    public List<Tuple<int, int>> TimeAnimalWasMovedByPlayer;
    public List<Tuple<int,int>> TimePowerUpUsedByPlayer;
    /// <summary>
    /// Sent as a plain JSON number; Reset sets it to -1, the value a new or just-reset package
    /// holds.
    /// </summary>
    public int Seed;

    public MultiplayerTBMInitPackage()
    {
        Reset();
    }

    /// <summary>
    /// Lists and sub-packages are kept by reference, so ParseJSON on this instance would clear the
    /// caller's lists. GetJSON needs all four members to be non-null.
    /// </summary>
    public MultiplayerTBMInitPackage(MultiplayerInitPackage playerData, MultiplayerResultPackage resultPackage, int challengerTimerScoreFromOtherPlayer, 
        List<Tuple<int, int>> timeAnimalWasMovedByPlayer, List<Tuple<int, int>> timePowerUpUsedByPlayer, int seed)
    {
        PlayerData = playerData;
        ResultPackage = resultPackage;
        ChallengerTimerScoreFromOtherPlayer = challengerTimerScoreFromOtherPlayer;
        TimeAnimalWasMovedByPlayer = timeAnimalWasMovedByPlayer;
        TimePowerUpUsedByPlayer = timePowerUpUsedByPlayer;
        Seed = seed;
    }

    public JSONObject GetJSON()
    {
        JSONObject data = new JSONObject();
        data.AddField("playerData", PlayerData.GetJSON());
        data.AddField("resultData", ResultPackage.GetJSON());
        data.AddField("challengerTimerScoreFromOtherPlayer", ChallengerTimerScoreFromOtherPlayer);
        data.AddField("seed", Seed);

        // Each move becomes an object with "time" and "animalWeight", and each power-up use an
        // object with "time" and "powerUp", in list order; an empty list is sent as an empty
        // array.
        JSONObject animalMovedArray = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Tuple<int,int> entry in TimeAnimalWasMovedByPlayer)
        {
            JSONObject timeData = new JSONObject();
            timeData.AddField("time", entry.First);
            timeData.AddField("animalWeight", entry.Second);
            animalMovedArray.Add(timeData);
        }
        data.AddField("timeAnimalWasMovedByPlayer", animalMovedArray);

        JSONObject powerUpUsedArray = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Tuple<int, int> entry in TimePowerUpUsedByPlayer)
        {
            JSONObject timeData = new JSONObject();
            timeData.AddField("time", entry.First);
            timeData.AddField("powerUp", entry.Second);
            powerUpUsedArray.Add(timeData);
        }
        data.AddField("timePowerUpUsedByPlayer", powerUpUsedArray);

        return data;
    }

    public void ParseJSON(JSONObject jsonData)
    {
        // The two scalar fields are read first. The sub-packages are then parsed into the
        // instances already held, so they must be non-null.
        jsonData.GetField(ref ChallengerTimerScoreFromOtherPlayer, "challengerTimerScoreFromOtherPlayer");
        jsonData.GetField(ref Seed, "seed");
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
        // Each list is cleared before its key is checked, so an absent or non-array value leaves
        // it empty; every element's pair starts at (0, 0) before it is read.
        TimeAnimalWasMovedByPlayer.Clear();
        JSONObject animalWasMovedByPlayerObj = jsonData.GetField("timeAnimalWasMovedByPlayer");
        if (animalWasMovedByPlayerObj != null && animalWasMovedByPlayerObj.IsArray)
        {
            foreach (JSONObject timeObj in animalWasMovedByPlayerObj.list)
            {
                int time = 0;
                int animalWeight = 0;
                timeObj.GetField(ref time, "time");
                timeObj.GetField(ref animalWeight, "animalWeight");
                TimeAnimalWasMovedByPlayer.Add(new Tuple<int, int>(time, animalWeight));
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
    }

    public byte[] SerializeJSON()
    {
        return Encoding.UTF8.GetBytes(GetJSON().ToString());
    }

    public MultiplayerTBMInitPackage DeserializeJSON(byte[] data)
    {
        // Reset supplies fresh members, so parsing cannot alter objects passed to an earlier
        // constructor call.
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
        // A fresh MultiplayerInitPackage also draws a new RandomHash, which ParseJSON replaces
        // whenever the message has a playerData object.
        PlayerData = new MultiplayerInitPackage();
        ResultPackage = new MultiplayerResultPackage();
        ChallengerTimerScoreFromOtherPlayer = -1;
        TimeAnimalWasMovedByPlayer = new List<Tuple<int, int>>();
        TimePowerUpUsedByPlayer = new List<Tuple<int, int>>();
        Seed = -1;
    }
}
