/*
 * Saves and restores the game as one binary blob, kept in PlayerPrefs as base64, in a local file
 * and in cloud storage through GPGames.Instance. Loads go through TryLoadCloud or TryLoadLocal
 * into AttemptReload, which checks the save's format version and play time and may ask the player
 * through DLG_CloudConflict before LoadGame_DisplayError applies the data. SaveGame and LoadGame
 * share one Serialize routine plus SerializeTabs, so the byte layout is the order of those calls,
 * the same in both directions. The loadCount counter is raised by NotifyLoadBegin and lowered by
 * NotifyLoadEnd around each async load and cloud save, and it drives IsLoading. EnableCloudSave
 * and EnableLocalSave decide where SaveGame writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Persistence : MonoBehaviour
{
    /// <summary>
    /// Current save format number, written at the head of every save; a loaded save with a higher
    /// number is refused in AttemptReload.
    /// </summary>
    public const int SerialVersion = 13;
    public const int AutosaveInterval = 2 * 60;
    public const string GameSaveKey = "GAME_Save";
    public DLG_MessageBox MessageBox;
    public DLG_Confirm DLG_LocalDisabled;
    public DLG_CloudConflict DLG_CloudConflict;
    /// <summary>
    /// Starts false. AttemptReload turns it on for cloud sources. It is turned off by a failed
    /// login, by more than five failed cloud saves in a row, or by the player's choice in the
    /// conflict dialog.
    /// </summary>
    [NonSerialized]
    public bool EnableCloudSave;

    /// <summary>
    /// Cleared when the local save has a newer format than SerialVersion, which stops SaveGame
    /// writing locally until the player confirms the dialog.
    /// </summary>
    [NonSerialized]
    public bool EnableLocalSave = true;

    public UIStats CommandHub;
    public UISTowers Shop;
    public PurchaseManager Purchases;
    public TaskManager TaskManager;
    public Tutorial Tutorial;
    public UIArtilleryBar ArtilleryBar;

    /// <summary>
    /// MinValue makes TimeSinceSave very large until the first save or load, so the 10-second
    /// checks in AttemptReload do not pass at startup.
    /// </summary>
    public DateTime LastSaveTime = DateTime.MinValue;
    public DateTime LastCloudSaveTime = DateTime.MinValue;

    /// <summary>
    /// Number of pending loads and cloud saves. IsLoading is true while it is above zero.
    /// </summary>
    private int loadCount;

    public enum LoadSource
    {
        Local,
        Cloud,
        CloudExplicit,
    }

    private int FailedCloudSaves;

    public bool IsLoading { get { return loadCount > 0; } }

    public bool IsLoadingOrLoggingIn { get { return IsLoading || GPGames.Instance.IsLoggingIn; } }

    public TimeSpan TimeSinceSave { get { return DateTime.Now - LastSaveTime; } }

    public TimeSpan TimeSinceCloudSave { get { return DateTime.Now - LastCloudSaveTime; } }

    public static string Base64Encode(byte[] data)
    {
        return Convert.ToBase64String(data);
    }

    public static byte[] Base64Decode(string base64EncodedData)
    {
        return System.Convert.FromBase64String(base64EncodedData);
    }

    /// <summary>
    /// Loads at once from whatever source is available. Once the login result is known, it either
    /// requests the cloud save again or turns cloud saving off.
    /// </summary>
    public void StartGame(Game game)
    {
        Debug.Log("Using save location: " + GetSavePath());

        LoadGame(game);

        GPGames.Instance.WhenLogIn(signedIn =>
        {
            if (signedIn)
            {
                TryLoadCloud(game);
            }
            else
            {
                this.EnableCloudSave = false;
            }
        });
    }

    /// <summary>
    /// The returned id is always 0 and NotifyLoadEnd does not use it. Each call must be matched by
    /// exactly one NotifyLoadEnd, or IsLoading stays true.
    /// </summary>
    public int NotifyLoadBegin()
    {
        this.loadCount++;
        return 0;
    }

    public void NotifyLoadEnd(int id)
    {
        if (this.loadCount > 0)
        {
            this.loadCount--;
        }
        else
        {
            Debug.LogError("Attempted loadCount < 0");
        }
    }

    /// <summary>
    /// Uses the Android internal path only when a save already exists there. Otherwise it uses
    /// persistentDataPath, which is also where SaveGame creates a new file.
    /// </summary>
    string GetSavePath()
    {
        var internalPath = AndroidPath.GetInternalPath() + "/save.sav";

        if (File.Exists(internalPath))
        {
            return internalPath;
        }
        
        return Application.persistentDataPath + "/save.sav";
    }

    /// <summary>
    /// Brackets the async load with begin and end so IsLoading covers it. Null data skips the
    /// reload but still ends the load.
    /// </summary>
    public void TryLoadCloud(Game game)
    {
        var id = this.NotifyLoadBegin();

        TryLoadCloud(data =>
        {
            if (data != null)
            {
                this.AttemptReload(game, data, LoadSource.Cloud);
            }

            this.NotifyLoadEnd(id);
        });
    }

    public void TryLoadLocal(Game game)
    {
        var id = this.NotifyLoadBegin();

        TryLoadLocal(data =>
        {
            if (data != null)
            {
                this.AttemptReload(game, data, LoadSource.Local);
            }

            this.NotifyLoadEnd(id);
        });
    }

    /// <summary>
    /// If GPGames throws synchronously, the callback gets null here. Otherwise GPGames invokes the
    /// callback.
    /// </summary>
    public void TryLoadCloud(Action<byte[]> callback)
    {
        try
        {
            GPGames.Instance.LoadGame(callback);
            return;
        }
        catch (Exception e)
        {
            Debug.LogError("Unable to load from cloud! " + e);
        }

        if (callback != null)
            callback.Invoke(null);
    }


    /// <summary>
    /// Tries three steps in order and stops at the first that succeeds. First the base64
    /// PlayerPrefs copy, then the save file, then null. A PlayerPrefs read or decode failure is
    /// logged and falls through to the file.
    /// </summary>
    public void TryLoadLocal(Action<byte[]> callback)
    {
        try
        {
            if (PlayerPrefs.HasKey(GameSaveKey))
            {
                callback(Persistence.Base64Decode(PlayerPrefs.GetString(GameSaveKey)));
                return;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load player prefs: " + e);
        }

        try
        {
            var path = this.GetSavePath();

            if (System.IO.File.Exists(path))
            {
                callback(File.ReadAllBytes(path));
                return;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load file: " + e);
        }

        callback(null);
    }

    bool IsCloud(LoadSource source)
    {
        return source == LoadSource.Cloud || source == LoadSource.CloudExplicit;
    }

    /// <summary>
    /// Decides whether incoming save data replaces the running game, and for cloud data whether
    /// cloud saving stays on. Each early return keeps the current game unchanged.
    /// </summary>
    public void AttemptReload(Game game, byte[] data, LoadSource source)
    {

        if (this.IsCloud(source))
        {
            // Any cloud source turns cloud saving back on before the data is checked; the branches
            // below may turn it off again.
            this.EnableCloudSave = true;
        }

        if (data == null || data.Length == 0)
        {
            // An explicit cloud request that finds nothing stored uploads the current game
            // instead.
            if (source == LoadSource.CloudExplicit)
            {
                SaveGame(game);
            }

            return;
        }

        var serialVersion = 0;
        var meta = new GameMeta();

        try
        {
            // Reads only the header part (version, currencies, times, stages, stats), not the tab
            // data.
            meta = this.GetGameMeta(data, out serialVersion);

            // A save written by a newer format cannot be read.
            if (serialVersion > Persistence.SerialVersion)
            {
                if (this.IsCloud(source))
                {
                    MessageBox.Show("Wrong version", "Update Turret Fusion to enable cloud save.");
                    // For cloud data, cloud saving is switched off.
                    this.DisableCloudSave();
                }
                else
                {
                    UnityEngine.Analytics.Analytics.CustomEvent("LocalSaveError", new Dictionary<string, object>
                    {
                        { "game_version", Persistence.SerialVersion },
                        { "save_version", serialVersion },
                    });

                    // For local data, local saving is paused until the player accepts the dialog.
                    // Without the dialog, local saving stays on.
                    if (DLG_LocalDisabled != null)
                    {
                        this.EnableLocalSave = false;
                        DLG_LocalDisabled.Show(result =>
                        {
                            if (result)
                            {
                                this.EnableLocalSave = true;
                            }
                        });
                    }
                }

                return;
            }

            // An explicit cloud load always asks the player. Cloud saving is paused while the
            // dialog is open. Cloud loads the data, Local overwrites the cloud with the running
            // game, and any other answer turns cloud saving off.
            if (source == LoadSource.CloudExplicit && this.DLG_CloudConflict != null)
            {
                var localMeta = this.GetGameMeta(game);
                this.EnableCloudSave = false;

                this.DLG_CloudConflict.Show(result =>
                {
                    if (result == DLG_CloudConflict.Results.Cloud)
                    {
                        this.LoadGame_DisplayError(data, game, source);
                    }
                    else if (result == DLG_CloudConflict.Results.Local)
                    {
                        this.EnableCloudSave = true;
                        this.SaveGame(game);
                    }
                    else
                    {
                        this.DisableCloudSave();
                    }
                }, localMeta, meta);

                return;
            }
            else if (game.PlayTime > TimeSpan.FromSeconds(10) && meta.PlayTime <= game.PlayTime)
            {
                // Keeps the running game when it has run over 10 seconds and the incoming save's
                // play time is no greater. For example, 300 s running against a 200 s save returns
                // here.
                return;
            }
        }
        catch
        {
            // If the header cannot be read, an already loaded game is kept. Otherwise control
            // falls through so LoadGame_DisplayError reports the corrupt save.
            if (game.IsGameLoaded())
                return;
        }

        // Loads without asking when no game is loaded yet, or when the last save or load was under
        // 10 seconds ago.
        if (!game.IsGameLoaded() || this.TimeSinceSave < TimeSpan.FromSeconds(10))
        {
            this.LoadGame_DisplayError(data, game, source);
        }
        else
        {
            // Dry-run parse first, so bad data is logged and dropped before the player is asked.
            if (!this.ValidateSave(data))
            {
                return;
            }

            // If there is no conflict dialog, the incoming data is not loaded.
            if (this.DLG_CloudConflict != null)
            {
                var localMeta = this.GetGameMeta(game);

                this.DLG_CloudConflict.Show(result =>
                {
                    if (result == DLG_CloudConflict.Results.Cloud)
                    {
                        this.LoadGame_DisplayError(data, game, source);
                    }
                    else if (result == DLG_CloudConflict.Results.Local)
                    {
                        this.EnableCloudSave = true;
                        this.SaveGame(game);
                    }
                    else
                    {
                        this.DisableCloudSave();
                    }

                }, localMeta, meta);

                return;

            }
        }
    }

    void DisableCloudSave()
    {
        this.EnableCloudSave = false;
    }

    /// <summary>
    /// Parses with a null game, which reads the version, currencies and stages but no tab data and
    /// changes no game state. Returns true only when no exception is thrown.
    /// </summary>
    bool ValidateSave(byte[] data)
    {
        try
        {
            using (var stream = new MemoryStream(data))
            {
                LoadGame(stream, null);
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load save: " + e);
        }

        return false;
    }

    void LoadGame_DisplayError(byte[] data, Game game, LoadSource source)
    {
        // Resets the save clock so the 10-second window in AttemptReload counts from this load.
        this.LastSaveTime = DateTime.Now;

        if (this.IsCloud(source))
        {
            this.LastCloudSaveTime = DateTime.Now;
            // A successful or attempted cloud load resets the cloud-save time and turns cloud
            // saving back on.
            this.EnableCloudSave = true;
        }

        try
        {
            LoadGame(data, game);
        }
        catch (Exception e)
        {
            // Any exception during the load is logged and shown to the player as a corrupt-save
            // message. The game may be partly updated at that point.
            Debug.LogError("Unable to load! " + e);

            MessageBox.Show("Error", "We are terribly sorry, but your save file is corrupt.\nEmail us at support@studio.example to see what we can do.");
        }
    }

    void LoadGame(byte[] data, Game game)
    {
        using (var stream = new MemoryStream(data))
        {
            LoadGame(stream, game);
        }
    }

    public void LoadGame(Game game)
    {
        // Try cloud first.
        TryLoadCloud(game);
        TryLoadLocal(game);
    }

    public void SaveGame(Game game, bool enableCloud = true)
    {
        // Refreshes each StageMeta from its live stage before serializing, so the saved towers
        // match the board.
        var stages = game.Stages;
        var metas = game.StageMetas;

        for (var i = 0; i < stages.Length; i++)
        {
            metas[i] = stages[i].GetMeta(metas[i]);
        }

        byte[] data;

        using (var stream = new MemoryStream())
        {
            SaveGame(stream, game);
            data = stream.ToArray();
        }

        // Set even when both cloud and local saving are off.
        this.LastSaveTime = DateTime.Now;

        if (this.EnableCloudSave && enableCloud)
        {
            // The cloud save counts as loading until GPGames calls back.
            var id = this.NotifyLoadBegin();
            try
            {
                GPGames.Instance.SaveGame(data, result =>
                {
                    this.NotifyLoadEnd(id);

                    if (result)
                    {
                        this.LastCloudSaveTime = DateTime.Now;
                        this.FailedCloudSaves = 0;
                    }
                    else if (++this.FailedCloudSaves > 5)
                    {
                        // Reached on the sixth failed cloud save in a row; a success resets the
                        // count to zero.
                        this.EnableCloudSave = false;
                    }
                });
            }
            catch (Exception e)
            {
                // A synchronous throw ends the load bracket but does not add to the failure count.
                this.NotifyLoadEnd(id);
                Debug.LogError("Unable to save to cloud! " + e);
            }
        }

        if (this.EnableLocalSave)
        {
            try
            {
                // Two local copies, each in its own try so one failing does not skip the other.
                // TryLoadLocal prefers this PlayerPrefs copy.
                PlayerPrefs.SetString(GameSaveKey, Base64Encode(data));
                PlayerPrefs.Save();
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to save to player prefs! " + e);
            }

            try
            {
                // FileMode.Create replaces any existing file, so shorter data leaves no old bytes
                // behind.
                using (var file = System.IO.File.Open(GetSavePath(), System.IO.FileMode.Create))
                {
                    file.Write(data, 0, data.Length);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to save to file! " + e);
            }
        }
    }

    public GameMeta GetGameMeta(byte[] data)
    {
        var version = 0;
        return this.GetGameMeta(data, out version);
    }

    /// <summary>
    /// The reader starts at the current version, but Serialize first reads the stored version into
    /// serializer.Version. So the out value is the save's own format number.
    /// </summary>
    public GameMeta GetGameMeta(byte[] data, out int serialVersion)
    {
        var gameMeta = new GameMeta();
        
        var serializer = new SerialReader(new MemoryStream(data)) { Version = Persistence.SerialVersion };

        Serialize(serializer, ref gameMeta, null);

        serialVersion = serializer.Version;

        return gameMeta;
    }

    /// <summary>
    /// The snapshot shares the game's StageMetas array and GameStats object rather than copying
    /// them.
    /// </summary>
    public GameMeta GetGameMeta(Game game)
    {
        return new GameMeta
        {
            Biomass = game.BioMassField.Value,
            Coins = game.CoinsField.Value,
            StageMetas = game.StageMetas,
            GameStats = game.GameStats,
            LastUpdateTime = game.LastUpdateTime,
            PlayTime = game.PlayTime,
        };
    }

    /// <summary>
    /// With a null game this is a dry run. Stage tower types stay null, tab data is not read and
    /// LoadFromMeta is not called.
    /// </summary>
    public void LoadGame(Stream stream, Game game)
    {
        var serializer = new SerialReader(stream) { Version = Persistence.SerialVersion };

        var gameMeta = new GameMeta();
        if (game != null)
        {
            // Hands in the game's own StageMetas and GameStats so Serialize and
            // GameStats.Serialize work on them.
            gameMeta.StageMetas = game.StageMetas;
            gameMeta.GameStats = game.GameStats;
        }

        Serialize(serializer, ref gameMeta, game != null ? game.Stages : null);

        if (game != null)
        {
            SerializeTabs(serializer);
            game.LoadFromMeta(gameMeta);
        }
    }

    public void SaveGame(Stream stream, Game game)
    {
        var serializer = new SerialWriter(stream) { Version = Persistence.SerialVersion };

        var meta = this.GetGameMeta(game);

        Serialize(serializer, ref meta, game.Stages);

        SerializeTabs(serializer);
    }

    /// <summary>
    /// The order of these calls is part of the format and must match between reading and writing.
    /// TaskManager data exists only from version 5 on.
    /// </summary>
    void SerializeTabs(Serializer serializer)
    {
        this.CommandHub.Serialize(serializer);
        this.Shop.Serialize(serializer);
        this.Purchases.Serialize(serializer);

        if (serializer.Version >= 5)
        {
            this.TaskManager.Serialize(serializer);
        }

        this.Tutorial.Serialize(serializer);
        this.ArtilleryBar.Serialize(serializer);
    }

    /// <summary>
    /// One routine handles both reading and writing through the Serializer. The sequence of calls
    /// is the save layout, so fields can only be added behind version checks.
    /// </summary>
    static void Serialize(Serializer serializer, ref GameMeta gameMeta, Stage[] readonlyStages)
    {
        // Serializing the version first means that, when reading, the save's version replaces the
        // reader's, and every later check follows the save's format.
        serializer.Serialize(ref serializer.Version);

        // Currencies are stored as float, whatever their in-game type.
        gameMeta.Biomass = serializer.SerializeInline((float)gameMeta.Biomass);
        gameMeta.Coins = serializer.SerializeInline((float)gameMeta.Coins);

        if (serializer.Version >= 11)
        {
            // From version 11 on, LastUpdateTime follows the coins. Older saves have it at the
            // end, after GameStats.
            serializer.Serialize(ref gameMeta.LastUpdateTime);
        }

        if (serializer.Version >= 12)
        {
            serializer.Serialize(ref gameMeta.PlayTime);

            if (gameMeta.PlayTime < TimeSpan.Zero)
            {
                // Negative play time read from a save is clamped to zero.
                gameMeta.PlayTime = TimeSpan.Zero;
            }
        }

        var stageMetas = gameMeta.StageMetas;
        var stageCount = stageMetas != null ? stageMetas.Length : 0;

        if (serializer.Serialize(ref stageCount))
        {
            // A true result from Serialize replaces the array with a new one of the serialized
            // length.
            stageMetas = new StageMeta[stageCount];
        }

        for (var i = 0; i < stageCount; i++)
        {
            if (serializer.IsReading)
            {
                stageMetas[i] = new StageMeta();
            }

            var stageMeta = stageMetas[i];

            // When stages are given, the save must have no more stages than readonlyStages holds,
            // or this index throws.
            var readonlyStage = readonlyStages != null ? readonlyStages[i] : null;

            var towerCount = stageMeta.Towers != null ? stageMeta.Towers.Length : 0;
            if (serializer.Serialize(ref towerCount))
            {
                // A count of zero stores null rather than an empty array. The loop below then does
                // not run.
                stageMeta.Towers = towerCount == 0 ? null : new StageMeta.TowerMeta[towerCount];
            }

            for (var j = 0; j < towerCount; j++)
            {

                var towerMeta = stageMeta.Towers[j];

                // An empty string marks an empty tower slot. No offset is stored for it, and when
                // reading the slot keeps its previous value, which is null for a new StageMeta.
                var towerFileId = towerMeta && towerMeta.Type != null ? towerMeta.Type.FileId : string.Empty;

                serializer.Serialize(ref towerFileId);

                if (!string.IsNullOrEmpty(towerFileId))
                {
                    if (serializer.IsReading)
                    {
                        towerMeta = new StageMeta.TowerMeta();

                        towerMeta.Type = null;

                        // Tower types are resolved only when stages are supplied. In a header or
                        // validation read, Type stays null.
                        if (readonlyStage != null)
                        {
                            towerMeta.Type = readonlyStage.GetTowerType(towerFileId);
                        }
                    }

                    serializer.Serialize(ref towerMeta.Offset);
                }

                stageMeta.Towers[j] = towerMeta;
            }

            stageMetas[i] = stageMeta;
        }

        if (serializer.IsReading)
        {
            gameMeta.StageMetas = stageMetas;
        }

        GameStats.Serialize(serializer, gameMeta.GameStats);

        // Position of LastUpdateTime for saves older than version 11.
        if (serializer.Version < 11)
        {
            serializer.Serialize(ref gameMeta.LastUpdateTime);
        }
    }
}
