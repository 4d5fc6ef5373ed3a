/*
 * Collects static helpers used across the game: seeded random sources and list extensions, avatar
 * loading into sprites or UI images, localized duration text, a UTC-to-Pacific conversion,
 * decoding of digits packed into a long highscore value, and Android device queries through JNI.
 * Shuffle draws from Rng, so calling InitRandom first makes shuffles repeatable. Avatar URLs pass
 * through CorrectHighResURL before they are requested, and HighscoreItemData applies the same step
 * to stored avatar URLs. The two Random fields are the class's only state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using UnityEngine.UI;

public static class Helpers
{
    /// <summary>
    /// Both generators are replaced by InitRandom, so a reference kept to an old instance keeps the
    /// old sequence.
    /// </summary>
    public static System.Random Rng = new System.Random();
    public static System.Random PowerUpRandom = new System.Random();

    public static void InitRandom(int seed)
    {
        Rng = new System.Random(seed);
        // Both get the same seed and start with identical sequences, but as separate instances,
        // draws from one do not shift the other.
        PowerUpRandom = new System.Random(seed);
    }

    /// <summary>
    /// Fisher–Yates shuffle in place: n walks down from Count-1 to 1, and each step swaps position
    /// n with a random k in 0..n. Lists of zero or one item are left unchanged.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = Rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Copies length items starting at index into a new array; Array.Copy throws if that range runs
    /// past the end of data.
    /// </summary>
    public static T[] SubArray<T>(this T[] data, int index, int length)
    {
        T[] result = new T[length];
        Array.Copy(data, index, result, 0, length);
        return result;
    }

    public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
    { 
        // Each item is cloned through ICloneable into a new List, so the result is a separate
        // list; how deep each copy goes depends on the item's own Clone.
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    public static string CorrectHighResURL(string url)
    {
        if (url == null)
        {
            return null;
        }
        // Order matters: the longer "s240-ns-s564-ns" must be replaced before "s240-ns", or that
        // input would become "s96-ns-s564-ns", which the next step would then turn into
        // "s96-ns-ns".
        url = url.Replace("s240-ns-s564-ns", "s96-ns");
        url = url.Replace("s240-ns", "s96-ns");
        url = url.Replace("s96-ns-s564", "s96-ns");
        url = url.Replace("s96-ns-s282", "s96-ns");
        url = url.Replace("s120-ns-s282-ns", "s96-ns");
        url = url.Replace("s96-ns-s376", "s96-ns");
        url = url.Replace("s160-ns-s376-ns", "s96-ns");
        url = url.Replace("s320-ns-s752-ns", "s96-ns");

        return url;
    }

    public static IEnumerator LoadImage(SpriteRenderer playerAvatarSprite, string url = "http://avatars.example/default/s96-ns/", GameState.Team team = GameState.Team.Maya)
    {

        // Null or empty URLs skip the request and get the team's default icon.
        if (!String.IsNullOrEmpty(url))
        {
            url = CorrectHighResURL(url);
            //get image from URL
            WWW wwwRequestUserAvatar = new WWW(url);
            // The coroutine resumes once the request has finished, whether or not it succeeded.
            yield return wwwRequestUserAvatar;

            //set the image to the profile picture.
            if (url.Contains("http"))
            {
                // For strings containing "http", any error or a response of 100 bytes or less
                // counts as no image, and the team icon is used instead.
                if (String.IsNullOrEmpty(wwwRequestUserAvatar.error) && wwwRequestUserAvatar.bytes.Count() > 100)
                {
                    // Cuts a 96 by 96 rectangle from the texture's origin, with the pivot at its
                    // centre.
                    playerAvatarSprite.sprite = Sprite.Create(wwwRequestUserAvatar.texture, new Rect(0, 0, 96, 96), new Vector2(0.5f, 0.5f)); ;
                }
                else
                {
                    // Maya gets iconAvatarMaya; every other team, None included, gets
                    // iconAvatarNative.
                    playerAvatarSprite.sprite = Resources.Load<Sprite>("Bots/" + ((team == GameState.Team.Maya) ? "iconAvatarMaya" : "iconAvatarNative"));
                }
            }
            else
            {
                // Strings without "http" are read as sprite names under a Bots resource folder,
                // with the team icon as fallback; the web request above is still made for them.
                Sprite botSprite = Resources.Load<Sprite>("Bots/" + url);

                if (botSprite == null)
                {
                    botSprite = Resources.Load<Sprite>("Bots/" + ((team == GameState.Team.Maya) ? "iconAvatarMaya" : "iconAvatarNative"));
                }

                playerAvatarSprite.sprite = botSprite;
            }
            // The sprite keeps its texture; the request itself is released.
            wwwRequestUserAvatar.Dispose();
        }
        else
        {
            playerAvatarSprite.sprite = Resources.Load<Sprite>("Bots/" + ((team == GameState.Team.Maya) ? "iconAvatarMaya" : "iconAvatarNative"));
        }
    }

    /// <summary>
    /// Same flow as the SpriteRenderer overload, writing to a UI Image instead.
    /// </summary>
    public static IEnumerator LoadImage(Image playerAvatarSprite, string url = "http://avatars.example/default/s96-ns/", GameState.Team team = GameState.Team.Maya)
    {
        if (!String.IsNullOrEmpty(url))
        {
            url = CorrectHighResURL(url);
            WWW wwwRequestUserAvatar = new WWW(url);
            yield return wwwRequestUserAvatar;
            if (url.Contains("http"))
            {
                if (String.IsNullOrEmpty(wwwRequestUserAvatar.error) && wwwRequestUserAvatar.bytes.Count() > 100)
                {
                    playerAvatarSprite.sprite = Sprite.Create(wwwRequestUserAvatar.texture, new Rect(0, 0, 96, 96), new Vector2(0.5f, 0.5f)); ;
                }
                else
                {
                    playerAvatarSprite.sprite = Resources.Load<Sprite>("Bots/" + ((team == GameState.Team.Maya) ? "iconAvatarMaya" : "iconAvatarNative"));
                }
            }
            else
            {
                Sprite botSprite = Resources.Load<Sprite>("Bots/" + url);

                if (botSprite == null)
                {
                    botSprite = Resources.Load<Sprite>("Bots/" + ((team == GameState.Team.Maya) ? "iconAvatarMaya" : "iconAvatarNative"));
                }

                playerAvatarSprite.sprite = botSprite;
            }
            // The sprite keeps its texture; the request itself is released.
            wwwRequestUserAvatar.Dispose();
        }
        else
        {
            playerAvatarSprite.sprite = Resources.Load<Sprite>("Bots/" + ((team == GameState.Team.Maya) ? "iconAvatarMaya" : "iconAvatarNative"));
        }
    }

    //Converts a number of minutes into a formatted time string
    public static string GetTimeString(int minutes)
    {
        // Values of 1 or less, 0 and negatives included, read as the localized word for one with
        // the singular unit, because NumberToWords maps them all to Time.One.
        if (minutes <= 1)
        {
            return Helpers.NumberToWords(minutes) + " " + I2.Loc.ScriptLocalization.Get("Time.Minute");
        }
        else if (minutes >= 2 && minutes < 60)
        {
            return Helpers.NumberToWords(minutes) + " " + I2.Loc.ScriptLocalization.Get("Time.Minutes");
        }
        else if (minutes >= 60 && minutes < 120)
        {
            // Integer division truncates, so 90 minutes shows as one hour.
            return Helpers.NumberToWords(minutes / 60) + " " + I2.Loc.ScriptLocalization.Get("Time.Hour");
        }
        else if (minutes >= 120 && minutes < 1440)
        {
            // 150 minutes gives 150 / 60 = 2, shown with the plural unit.
            return Helpers.NumberToWords(minutes / 60) + " " + I2.Loc.ScriptLocalization.Get("Time.Hours");
        }
        else if (minutes >= 1440 && minutes < 2880)
        {
            return Helpers.NumberToWords(minutes / 60 / 24) + " " + I2.Loc.ScriptLocalization.Get("Time.Day");
        }
        else if (minutes >= 2880)
        {
            // 3000 minutes gives 3000 / 60 / 24 = 2 days, and the leftover hours are dropped.
            return Helpers.NumberToWords(minutes / 60 / 24) + " " + I2.Loc.ScriptLocalization.Get("Time.Days");
        }
        else
        {
            return string.Empty;
        }
    }

    //Converts a number into words
    public static string NumberToWords(int number)
    {
        // Only values up to 1 become a localized word; larger ones stay as digits.
        if (number <= 1)
            return I2.Loc.ScriptLocalization.Get("Time.One");
        else
            return number.ToString();
    }
    public static bool IsInDaylightSavingsPSTTime(DateTime date)
    {
        // Daylight savings time in the US starts on the second Sunday in March.
        // This may change in the future, so these values are hard coded for now.
        // Do check if you intend to use them.
        DateTime start = new DateTime(date.Year, 3, 1);
        // Finds the second Sunday: the days until the first Sunday, plus 1 for a 1-based day, plus
        // 7. If the 1st is a Wednesday (DayOfWeek 3), (7 - 3) % 7 + 1 + 7 = 12.
        int additionalDays = ((7 - (int)start.DayOfWeek) % 7) + 1 + 7;
        start = new DateTime(date.Year, 3, additionalDays, 2, 0, 0);

        // Daylight savings time in the US ends on the first Sunday in November.
        DateTime end = new DateTime(date.Year, 11, 1);
        // Same step without the extra week gives the first Sunday; a month that starts on a Sunday
        // yields (7 - 0) % 7 + 1 = 1.
        additionalDays = ((7 - (int)end.DayOfWeek) % 7) + 1;
        end = new DateTime(date.Year, 11, additionalDays, 2, 0, 0);

        // If outside of daylight savings time, make the offset -8.0 instead of -7.0
        if (date >= start && date <= end)
        {
            // Both bounds, 02:00 on each Sunday, count as inside the period.
            return true;
        }

        return false;
    }

    public static DateTime ConvertDateTimeFromUTCToPST(DateTime timeNow)
    {
        // Pacific standard time is 8 hours behind UTC, and 7 during daylight saving.
        int changeInTimeZone = 8;

        if (Helpers.IsInDaylightSavingsPSTTime(timeNow))
        {
            changeInTimeZone = 7;
        }
        return timeNow.Subtract(new TimeSpan(changeInTimeZone, 0, 0));
    }


    /// <summary>
    /// Recurses through every descendant, so the whole hierarchy ends up on the layer.
    /// </summary>
    public static void SetLayer(this Transform trans, int layer)
    {
        trans.gameObject.layer = layer;
        foreach (Transform child in trans)
            child.SetLayer(layer);
    }

    public static int GetChallengeTimeOfHighscore(long highscoreInformation)
    {
        // long divided by float gives a float, so the quotient is rounded, not truncated:
        // 2,370,000,000,000,000 gives 23.7, which rounds to 24.
        return Mathf.RoundToInt(highscoreInformation / Mathf.Pow(10, 14));
    }

    public static int[] GetTotemInformationOfHighscore(long highscoreInformation)
    {
        // Splits the lowest 12 digits into six two-digit groups, least significant first:
        // 504030201 gives 1, 2, 3, 4, 5, 0.
        int[] arr = new int[6];
        long rest = highscoreInformation;
        for(int i = 0; i < 6; i++)
        {
            arr[i] = (int)(rest % 100);
            rest = rest / 100;
        }

        return arr;
    }

    public static int GetTeamOfHighscore(long highscoreInformation)
    {
        // Last decimal digit, so 123 gives 3; a negative input gives a negative remainder.
        return (int)(highscoreInformation % 10);
    }

    public static int GetLevelOfHighscore(long highscoreInformation)
    {
        // Reads the last decimal digit as well, so 45 gives 5.
        return (int)(highscoreInformation % 10);
    }

    public static bool IsTablet()
    {
        // If any Android call throws, this stays 0 and the method returns false.
        float realDeviceDiagonalInInches = 0;
        try
        {
            using (AndroidJavaClass mUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaClass dmClass = new AndroidJavaClass("android.util.DisplayMetrics"))
                {
                    using (AndroidJavaObject dm = new AndroidJavaObject("android.util.DisplayMetrics"))
                    {
                        using (AndroidJavaObject currAct = mUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                        {
                            using (AndroidJavaObject wm = currAct.Call<AndroidJavaObject>("getWindowManager"))
                            {
                                using (AndroidJavaObject disp = wm.Call<AndroidJavaObject>("getDefaultDisplay"))
                                {
                                    disp.Call("getMetrics", dm);
                                    int realHeight = dm.Get<int>("heightPixels");
                                    int realWidth = dm.Get<int>("widthPixels");
                                    float screenDpiX = dm.Get<float>("xdpi");
                                    float screenDpiY = dm.Get<float>("ydpi");
                                    // Physical width and height in inches are pixels divided by
                                    // dpi on each axis, and the diagonal is their Pythagorean sum.
                                    float horizontal = Mathf.Pow(realWidth / screenDpiX, 2);
                                    float vertical = Mathf.Pow(realHeight / screenDpiY, 2);
                                    realDeviceDiagonalInInches = Mathf.Sqrt(horizontal + vertical);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            //Android device not connected
        }
        // A 1080 by 1920 screen at 420 dpi gives about 2.57 and 4.57 inches and a diagonal near
        // 5.25, so false; 6.5 inches or more counts as a tablet.
        if (realDeviceDiagonalInInches < 6.5f)
            return false;

        return true;
    }

    public static string GetVersionName()
    {
        string version = "1.0";
        // Reads versionName from the package's PackageInfo through the current activity; no
        // exception is caught here, and each Java object is disposed after the read.
        AndroidJavaClass jcPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject playerActivity = jcPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject pm = playerActivity.Call<AndroidJavaObject>("getPackageManager");
        string packageName = playerActivity.Call<string>("getPackageName");
        AndroidJavaObject pInfo = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
        version = pInfo.Get<string>("versionName");
        pInfo.Dispose();
        pm.Dispose();
        playerActivity.Dispose();
        jcPlayer.Dispose();

        return version;
    }
}
