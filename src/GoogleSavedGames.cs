/*
 * Loads and saves one cloud snapshot, titled by saveGameName, through the Google Play saved-games
 * manager, and hands the resulting SaveGame to listeners of OnSaveGameLoaded. The flow starts when
 * the manager reports its list of available saves. A matching title triggers a load by name, no
 * match starts a fresh save, and a failed listing raises OnSaveGameFailed. A real or fresh save
 * sets saveGameLoaded, which gates SaveGame, and records the load time so each save can report
 * accumulated play time. Conflicts are settled in favour of the newer snapshot.
 */
using UnityEngine;
using System;

public class GoogleSavedGames : MonoBehaviour
{
    /// <summary>
    /// Snapshot title used both to find the existing save in the available list and to name every
    /// new snapshot, so a save under any other title is never found.
    /// </summary>
    private const string saveGameName = "totemtower_12";

    /// <summary>
    /// Assigned in Start, so it is null until this component's Start has run.
    /// </summary>
    public static GoogleSavedGames Instance;

    public delegate void SaveGameLoadedAction(SaveGame saveGame);
    public static event SaveGameLoadedAction OnSaveGameLoaded;

    public delegate void SaveGameFailedAction();
    public static event SaveGameFailedAction OnSaveGameFailed;

    /// <summary>
    /// Together with ticksTimePlayedInSaveGame this gives total play time: the time stored in the
    /// snapshot plus wall-clock time since loading.
    /// </summary>
    private DateTime timeWhenSaveGameWasLoaded;
    private long ticksTimePlayedInSaveGame;
    /// <summary>
    /// Set only after a real snapshot was read or a fresh save was started; a failed or empty load
    /// leaves it false.
    /// </summary>
    private bool saveGameLoaded = false;

    public void SaveGame(byte[] savedData)
    {
        // Until a load or a fresh start has set the flag, the call only logs and returns, so
        // nothing is sent to the cloud.
        if(!saveGameLoaded)
        {
            DebugController.Log("SaveGame isn't loaded yet");
            return;
        }

        DebugController.Log("Try to cloud save game");
        // Played time is the stored ticks plus the ticks elapsed since loading; 10 minutes stored
        // and a save 5 minutes after loading report 15 minutes' worth of ticks.
        SA_Singleton<GooglePlaySavedGamesManager>.instance.CreateNewSnapshot(saveGameName, string.Empty, Resources.Load("savegameicon") as Texture2D, savedData,
            DateTime.Now.Subtract(timeWhenSaveGameWasLoaded).Ticks + ticksTimePlayedInSaveGame);
    }

    public void LoadValues(GP_Snapshot snapshot)
    {
        // Only the first applied load counts; later snapshot results are ignored, so the play-time
        // bookkeeping is not reset.
        if (saveGameLoaded)
            return;

        // An empty snapshot is not deserialized and is handled like a failed load.
        if (snapshot.bytes.Length > 0)
        {
            SaveGame data = new SaveGame(false);
            data.DeserializeJSON(snapshot.bytes);

            if (data.CurrentTeam == GameState.Team.None)
            {
                // A save without a team gets one at random: Next(1, 3) returns 1 or 2 because the
                // upper bound is exclusive.
                var rand = new System.Random((int)DateTime.Now.Ticks);
                data.CurrentTeam = (GameState.Team)rand.Next(1, 3);
            }
            GameState.Instance.SetTeams(data.CurrentTeam, data.CurrentTeam);
            TeamHighscoreManager.IncreaseTeamHighscoreBy(0, data.CurrentTeam);

            // Bookkeeping and the flag are set before the event fires, so listeners that save at
            // once pass the guard in SaveGame.
            timeWhenSaveGameWasLoaded = DateTime.Now;
            ticksTimePlayedInSaveGame = snapshot.meta.TotalPlayedTime;
            saveGameLoaded = true;
            if (OnSaveGameLoaded != null)
                OnSaveGameLoaded(data);

            DebugController.Log("Level loaded from cloud save " + data.ToString());
        }
        else
        {
            // Called with init false, so saveGameLoaded stays false and saving remains blocked.
            LoadDefaultValues();
        }
    }

    void Start()
    {
        Instance = this;
    }

    void OnEnable()
    {
        // The manager's events are static, so handlers are added on enable and removed on disable
        // to keep callbacks from reaching a disabled component.
        GooglePlaySavedGamesManager.ActionConflict += HandleActionConflict;
        GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += HandleActionAvailableGameSavesLoaded;
        GooglePlaySavedGamesManager.ActionGameSaveLoaded += HandleActionGameSaveLoaded;
        GooglePlaySavedGamesManager.ActionGameSaveResult += HandleActionGameSaveResult; 
    }


    void OnDisable()
    { 
        GooglePlaySavedGamesManager.ActionConflict -= HandleActionConflict;
        GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded -= HandleActionAvailableGameSavesLoaded;                                                              
        GooglePlaySavedGamesManager.ActionGameSaveLoaded -= HandleActionGameSaveLoaded;                             
        GooglePlaySavedGamesManager.ActionGameSaveResult -= HandleActionGameSaveResult; 
    }

    void HandleActionGameSaveLoaded(GP_SpanshotLoadResult result) {
        DebugController.Log("ActionGameSaveLoaded: " + result.message); 
        if(result.isSuccess) 
        {
            LoadValues (result.Snapshot);
        } 
        else 
        {
            LoadDefaultValues();
        }
    }


    void HandleActionAvailableGameSavesLoaded(GooglePlayResult res) {

        if(!res.isSuccess) 
            {
            // With no save list, the totem moves off screen, the main menu opens one second later
            // and OnSaveGameFailed fires; Invoke finds OpenMainMenu by its name string, so
            // renaming that method breaks the call.
            GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;
            Invoke("OpenMainMenu", 1);
            if (OnSaveGameFailed != null)
                OnSaveGameFailed();
            return;
        }
               
        bool found = false;
        // The loop logs every entry's metadata and does not stop at the first title match.
        foreach (GP_SnapshotMeta meta in SA_Singleton<GooglePlaySavedGamesManager>.instance.AvailableGameSaves) 
        {
            DebugController.Log("Meta.Title: " + meta.Title);
            DebugController.Log("Meta.Description: " + meta.Description); 
            DebugController.Log("Meta.CoverImageUrl): " + meta.CoverImageUrl); 
            DebugController.Log("Meta.LastModifiedTimestamp: " + meta.LastModifiedTimestamp); 

            if(meta.Title == saveGameName)
            {
                found = true;
            }
        }

        if(found)
        {
            // The loaded result arrives later through HandleActionGameSaveLoaded.
            SA_Singleton<GooglePlaySavedGamesManager>.instance.LoadSpanshotByName(saveGameName);
        }else
        {
            // No snapshot with this title exists, so a fresh save is started and marked as loaded.
            LoadDefaultValues(true);
        }

    }

    /// <summary>
    /// Invoked by name after the saved-game list failed to load, as ShowOfflineMode does in
    /// GooglePlayMultiplayerManager.
    /// </summary>
    private void OpenMainMenu()
    {
        GooglePlayMultiplayerManager.Instance.OpenMainMenu();
    }
        
        
    void HandleActionConflict(GP_SnapshotConflict result) {
        DebugController.Log("Conflict Detected: ");
        
        GP_Snapshot serverSnapshot = result.Snapshot;          // snapshot taken from Google's server
        GP_Snapshot localSnapshot = result.ConflictingSnapshot;// this snapshot is created from local cache 
        
        // Resolving conflict by selecting last modified snapshot as resolved one
        
        GP_Snapshot resolvedSnapshot = serverSnapshot;
        // Only a strictly newer local timestamp wins; on a tie the server snapshot is kept.
        if (serverSnapshot.meta.LastModifiedTimestamp < localSnapshot.meta.LastModifiedTimestamp) {
            resolvedSnapshot = localSnapshot;
        }
        
        result.Resolve(resolvedSnapshot);               
    }
        
    /// <summary>
    /// Only logs the outcome; a failed save is not retried here.
    /// </summary>
    void HandleActionGameSaveResult (GP_SpanshotLoadResult result) {
        DebugController.Log("ActionGameSaveResult: " + result.message); 
        if(result.isSuccess) {
            DebugController.Log("Games Saved: " + result.Snapshot.meta.Title); 
        } else {
            DebugController.Log("Games Save Failed"); 
        }
    }


    void LoadDefaultValues(bool init=false)
    {
        // init false means a load failed, so the method only logs and the flag stays false; init
        // true means no save exists yet, so saving becomes allowed.
        if (!init)
        {
            DebugController.Log("CloudSave couldn't be loaded");
        }
        else
        {
            // A new save starts with no play time, counted from now.
            timeWhenSaveGameWasLoaded = DateTime.Now;
            saveGameLoaded = true;
        }

        // Listeners get a new SaveGame in both cases, while UpdateGameState runs only for a fresh
        // save.
        SaveGame data = new SaveGame(init);

         if (OnSaveGameLoaded != null)
            OnSaveGameLoaded(data);

        if(init)
            GameState.Instance.UpdateGameState();
    }
}
