/*
 * Carries the match outcome numbers for both sides (totem counts, times and reaction times) and
 * maps them to JSON keys. Field initializers supply the values a new instance holds until
 * ParseJSON or a caller sets others. Reaction times are doubles sent as invariant-culture strings,
 * while the other four values go out as JSON numbers.
 */
using System.Globalization;

public class MultiplayerResultPackage
{
    public int PlayerTotemCount = 0;
    public int OtherPlayerTotemCount = 0;
    public int PlayerTime = 600;
    public int OtherPlayerTime = 600;
    public double PlayerReactionTime = 100;
    public double OtherPlayerReactionTime = 100;

    public void ParseJSON(JSONObject jsonData)
    {
        jsonData.GetField(ref PlayerTime, "playerTime");
        jsonData.GetField(ref OtherPlayerTime, "otherPlayerTime");
        jsonData.GetField(ref PlayerTotemCount, "playerTotemCount");
        jsonData.GetField(ref OtherPlayerTotemCount, "otherPlayerTotemCount");
        JSONObject playerReactionTimeJson = jsonData.GetField("playerReactionTime");
        if (playerReactionTimeJson != null)
        {
            // On failure TryParse sets its out value to 0, so malformed text replaces the 100
            // default with 0. NumberStyles.Float admits no group separators: "0.25" gives 0.25,
            // but "0,25" fails and gives 0.
            double.TryParse(playerReactionTimeJson.str, NumberStyles.Float, CultureInfo.InvariantCulture, out PlayerReactionTime);
        }

        JSONObject otherPlayerReactionTimeJson = jsonData.GetField("otherPlayerReactionTime");
        if (otherPlayerReactionTimeJson != null)
        {
            double.TryParse(otherPlayerReactionTimeJson.str, NumberStyles.Float, CultureInfo.InvariantCulture, out OtherPlayerReactionTime);
        }
    }

    public JSONObject GetJSON()
    {
        JSONObject data = new JSONObject();
        data.AddField("playerTime", PlayerTime);
        data.AddField("otherPlayerTime", OtherPlayerTime);
        data.AddField("playerTotemCount", PlayerTotemCount);
        data.AddField("otherPlayerTotemCount", OtherPlayerTotemCount);
        // Written and read in the invariant culture, so devices with other decimal separators agree.
        data.AddField("playerReactionTime", PlayerReactionTime.ToString(CultureInfo.InvariantCulture));
        data.AddField("otherPlayerReactionTime", OtherPlayerReactionTime.ToString(CultureInfo.InvariantCulture));

        return data;
    }
}
