// Stand-in for Stan's GooglePlaySavedGamesManager: each player's snapshots by name, kept as files in the data folder.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePlaySavedGamesManager : GooglePlayService<GooglePlaySavedGamesManager>
{
	public static Action<GP_SnapshotConflict> ActionConflict = delegate { };
	public static Action<GP_SpanshotLoadResult> ActionGameSaveLoaded = delegate { };
	public static Action<GP_SpanshotLoadResult> ActionGameSaveResult = delegate { };
	public static Action<GooglePlayResult> ActionAvailableGameSavesLoaded = delegate { };

	private List<GP_SnapshotMeta> _availableGameSaves = new List<GP_SnapshotMeta>();

	public List<GP_SnapshotMeta> AvailableGameSaves { get { return _availableGameSaves; } }

	private static string Folder { get { return GooglePlayStore.Dir("saves", GooglePlayStore.Me); } }

	public void LoadAvailableSavedGames()
	{
		Later(() =>
		{
			if (!GooglePlayStore.SignedIn)
			{
				GooglePlayStore.Log("saved games not listed: not signed in");
				ActionAvailableGameSavesLoaded(new GooglePlayResult(GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED, "not signed in"));
				return;
			}
			_availableGameSaves = GooglePlayStore.ReadAll<SnapshotRecord>(Folder).ConvertAll(r => new GP_SnapshotMeta(r));
			GooglePlayStore.Log(GooglePlayStore.Me + " has " + _availableGameSaves.Count + " saved game(s)");
			ActionAvailableGameSavesLoaded(new GooglePlayResult(GP_GamesStatusCodes.STATUS_OK));
		});
	}

	public void LoadSpanshotByName(string name)
	{
		Later(() =>
		{
			SnapshotRecord record = GooglePlayStore.SignedIn ? GooglePlayStore.Read<SnapshotRecord>(GooglePlayStore.File(Folder, name)) : null;
			if (record == null)
			{
				GooglePlayStore.Log("snapshot '" + name + "' not loaded: " + (GooglePlayStore.SignedIn ? "not found" : "not signed in"));
				ActionGameSaveLoaded(new GP_SpanshotLoadResult(GP_GamesStatusCodes.STATUS_SNAPSHOT_NOT_FOUND, "snapshot not found", null));
				return;
			}
			GooglePlayStore.Log("loaded snapshot '" + name + "' of " + GooglePlayStore.Me + " (" + record.data.Length + " bytes)");
			ActionGameSaveLoaded(new GP_SpanshotLoadResult(GP_GamesStatusCodes.STATUS_OK, "snapshot loaded", new GP_Snapshot(record)));
		});
	}

	/// <summary>
	/// coverImage is ignored, and the saved record keeps an empty coverImageUrl. Google Play stores
	/// the cover image with the snapshot's metadata.
	/// </summary>
	public void CreateNewSnapshot(string name, string description, Texture2D coverImage, byte[] data, long playedTime)
	{
		if (!GooglePlayStore.SignedIn)
		{
			GooglePlayStore.Log("snapshot '" + name + "' not saved: not signed in");
			Later(() => ActionGameSaveResult(new GP_SpanshotLoadResult(GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED, "not signed in", null)));
			return;
		}
		SnapshotRecord record = new SnapshotRecord { title = name, description = description ?? "", lastModified = GooglePlayStore.Now, playedTime = playedTime, data = data ?? new byte[0] };
		GooglePlayStore.Write(GooglePlayStore.File(Folder, name), record);
		GooglePlayStore.Log("saved snapshot '" + name + "' of " + GooglePlayStore.Me + " (" + record.data.Length + " bytes)");
		GP_Snapshot snapshot = new GP_Snapshot(record);
		Later(() => ActionGameSaveResult(new GP_SpanshotLoadResult(GP_GamesStatusCodes.STATUS_OK, "snapshot saved", snapshot)));
	}
}
