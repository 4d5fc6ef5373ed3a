/*
 * Restores user options from a JSON string in PlayerPrefs when the scene starts, and writes them
 * back when the application quits. Sound, battery mode, language and notifications are saved.
 * Awake sets defaults first, and each stored field overrides them only if GetField returns it.
 * Battery mode is stored as the frame rate being under 60 and loaded back as 30 or 60 frames per
 * second. OnOptionsLoaded fires after loading, even when nothing was stored.
 */
using I2.Loc;
using UnityEngine;

/// <summary>
/// Control application option settings
/// </summary>
public class OptionController : MonoBehaviour
{
  #region Actions

  public delegate void OptionsLoadedAction();

  public static event OptionsLoadedAction OnOptionsLoaded;

  #endregion

  #region Unity Functions

  private void Awake()
  {
    Screen.sleepTimeout = SleepTimeout.NeverSleep;
    Application.targetFrameRate = 60;
  }

  private void Start()
  {
    LoadOptions();
  }

  private void OnApplicationQuit()
  {
    SaveOptions();
  }

  #endregion

  #region Private Functions

  /// <summary>
  /// Loads the option
  /// </summary>
  private void LoadOptions()
  {
    string json = PlayerPrefs.GetString("Options", string.Empty);
    if (!string.IsNullOrEmpty(json))
    {
      JSONObject rootNode = new JSONObject(json);

      JSONObject soundNode = rootNode.GetField("Sound");
      if (soundNode != null)
        AudioListener.pause = !soundNode.b;

      JSONObject batteryMode = rootNode.GetField("BatteryMode");
      if (batteryMode != null)
      {
        if (batteryMode.b)
          Application.targetFrameRate = 30;
        else
          Application.targetFrameRate = 60;
      }

      JSONObject languageNode = rootNode.GetField("Language");
      if (languageNode != null)
        LocalizationManager.CurrentLanguage = languageNode.str;

      JSONObject notificationSetting = rootNode.GetField("Notifications");
      if (notificationSetting != null)
        LocalNotificationController.EnableNotification = notificationSetting.b;
    }

    if (OnOptionsLoaded != null)
      OnOptionsLoaded();
  }

  /// <summary>
  /// Saves the settings
  /// </summary>
  private void SaveOptions()
  {
    JSONObject rootNode = new JSONObject(JSONObject.Type.OBJECT);

    rootNode.AddField("Sound", !AudioListener.pause);
    // Derived from the current frame rate: for example 30 saves true and 60 saves false.
    rootNode.AddField("BatteryMode", Application.targetFrameRate < 60);
    rootNode.AddField("Language", LocalizationManager.CurrentLanguage);
    rootNode.AddField("Notifications", LocalNotificationController.EnableNotification);

    PlayerPrefs.SetString("Options", rootNode.ToString());
    PlayerPrefs.Save();
  }

  #endregion
}
