/*
 * Shows whether today's challenge can be played and counts down to the next midnight of the
 * server's PST clock. HandleOnSaveGameLoaded copies the save game's challenge fields and, once
 * server time is known, GetTimeTillNextChallenge decides availability, writes ChallengeDone back
 * to the save game and starts a countdown coroutine. On each tick, DecreaseTimer refreshes the
 * text and, after midnight passes, reloads the state through the same handler. Connection events
 * lock or unlock the button, and every subscription made in OnEnable is removed in OnDisable.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ChallengeButton : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private GameObject available;
    [SerializeField]
    private GameObject notAvailable;
    [SerializeField]
    private Text timerText;
    [SerializeField]
    private CanvasGroup canvasGroup;

    private DateTime timeNextChallengeAppears;
    private DateTime currentPstTime;

    private bool serverTimeIsAvailable;

    private bool isChallengeDone;

    /// <summary>
    /// Set when the save game arrives before server time, so HandleOnServerTimeAvailable can finish
    /// the work later.
    /// </summary>
    private bool waitingForTimeAndSaveGameIsLoaded = false;

    void Awake()
    {
        button.interactable = false;
    }

    void OnEnable()
    {
        button.interactable = false;
        notAvailable.SetActive(false);
        available.SetActive(true);

        // Applies a save game that is already in memory; HandleOnSaveGameLoaded returns early
        // while it is not loaded.
        if (GameState.Instance != null)
            HandleOnSaveGameLoaded(GameState.Instance.CurrentSaveGame);
        
        TimeController.OnServerTimeAvailable += HandleOnServerTimeAvailable;
        GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        GooglePlayConnection.ActionPlayerDisconnected += DisableButton;
        GooglePlayConnection.ActionPlayerConnected += EnableButton;
    }

    void OnDisable()
    {
        // Stopping by name only affects coroutines started by name, which is how
        // GetTimeTillNextChallenge starts this one.
        StopCoroutine("UpdateTimeTillNextChallenge");

        TimeController.OnServerTimeAvailable -= HandleOnServerTimeAvailable;
        GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        GooglePlayConnection.ActionPlayerDisconnected -= DisableButton;
        GooglePlayConnection.ActionPlayerConnected -= EnableButton;
    }

    void EnableButton()
    {
        // Until both the save game and server time are known, a connection leaves it locked.
        if (isChallengeDone || !GameState.Instance.CurrentSaveGame.IsLoaded || !TimeController.Instance.ServerTimeIsAvailable)
            return;

        this.button.interactable = true;
        // The group takes the alpha of the button's own normal or disabled color, so the whole
        // control fades with it.
        canvasGroup.alpha = this.button.colors.normalColor.a;
    }

    void DisableButton()
    {
        this.button.interactable = false;
        canvasGroup.alpha = this.button.colors.disabledColor.a;
    }

    void HandleOnSaveGameLoaded(SaveGame saveGame)
    {
        if (!saveGame.IsLoaded)
            return;
        
        this.timeNextChallengeAppears = saveGame.TimeNextChallengeAppears;

        DebugController.Log("### HandleOnSaveGameLoaded - ChallengeDone " + saveGame.ChallengeDone);

        this.isChallengeDone = saveGame.ChallengeDone;

        // Locked until GetTimeTillNextChallenge has checked the time.
        this.button.interactable = false;

        if (TimeController.Instance.ServerTimeIsAvailable)
                GetTimeTillNextChallenge();
        else
            waitingForTimeAndSaveGameIsLoaded = true;
    }
    
    void HandleOnServerTimeAvailable(bool serverTimeAvailable)
    {
        serverTimeIsAvailable = serverTimeAvailable;
        if(waitingForTimeAndSaveGameIsLoaded && TimeController.Instance.ServerTimeIsAvailable) 
            GetTimeTillNextChallenge();
    }

    void GetTimeTillNextChallenge()
    {
        currentPstTime = TimeController.Instance.CurrentServerPSTTime;
        DebugController.Log("PST time: " + currentPstTime);
        
        // A next-challenge time already in the past clears the done flag: 10:00 against a current
        // 10:05 gives -5 minutes and clears it, while an equal time gives 0 and leaves it done.
        if (timeNextChallengeAppears.Subtract(currentPstTime).TotalMinutes < 0)
        {
            this.isChallengeDone = false;
        }

        button.interactable = !isChallengeDone;

        // Without a connection the button stays locked even when the challenge is open.
        if(GooglePlayConnection.state != GPConnectionState.STATE_CONNECTED)
            button.interactable = false;

        notAvailable.SetActive(isChallengeDone);
        available.SetActive(!isChallengeDone);

        DebugController.Log("### isChallengeDone: " + isChallengeDone);
        GameState.Instance.CurrentSaveGame.ChallengeDone = isChallengeDone;
        

        // Timer
        DateTime endTime = new DateTime(currentPstTime.Year, currentPstTime.Month, currentPstTime.Day, 0, 0, 0);
        endTime = endTime.Add(new TimeSpan(1, 0, 0, 0));

        // Remaining time to the next midnight, for example 22:15:30 gives 01:44:30; adding the
        // span to DateTime.Today lets the HH:mm:ss format print it as a clock time.
        DateTime timeLeft = DateTime.Today + endTime.Subtract(currentPstTime);

        this.timerText.text = timeLeft.ToString("HH:mm:ss");

        // Restarting keeps a single countdown running when this method runs again.
        StopCoroutine("UpdateTimeTillNextChallenge");
        StartCoroutine("UpdateTimeTillNextChallenge");
    }

    IEnumerator UpdateTimeTillNextChallenge()
    {
        while (true)
        {
            if (TimeController.Instance.ServerTimeIsAvailable)
            {
                DecreaseTimer();
                yield return new WaitForSeconds(1);
            }
            else
            {
                // Without server time it waits one frame and leaves the text unchanged.
                yield return null;
            }
        }
    }

    void DecreaseTimer()
    {
        // The midnight after the previous tick, so the tick that passes it unlocks the challenge.
        DateTime endTime = new DateTime(currentPstTime.Year, currentPstTime.Month, currentPstTime.Day, 0, 0, 0);
        endTime = endTime.Add(new TimeSpan(1, 0, 0, 0));

        currentPstTime = TimeController.Instance.CurrentServerPSTTime;

        DateTime timeLeft = DateTime.Today + endTime.Subtract(currentPstTime);

        this.timerText.text = timeLeft.ToString("HH:mm:ss");

        // For example, a previous tick at 23:59:59.6 and a current time of 00:00:00.6 give -0.6
        // seconds, which triggers the reload; the next tick then counts toward the following
        // midnight.
        if (endTime.Subtract(currentPstTime).TotalMinutes <= 0 && GameState.Instance != null)
        {
            // Unlock for next challenge
            GameState.Instance.CurrentSaveGame.HighscoreNotificationWasShown = false;
            GameState.Instance.UpdateGameState();
            // Server time is available here, so this calls GetTimeTillNextChallenge again, which
            // re-evaluates availability and restarts the countdown.
            HandleOnSaveGameLoaded(GameState.Instance.CurrentSaveGame);
        }
    }  

    public void ActionPlayChallenge()
    {
        GUIManager.Instance.IncreaseHighlightButtonIndex((int)GUIManager.TapButtonIndex.HighscoreButton);
        GooglePlayMultiplayerManager.Instance.CreateChallenge();
    }
}
