/*
 * Persists two string-to-string stores as YAML text files under Application.persistentDataPath:
 * one holds game progress, level records and game-mode config, and the other holds display, audio
 * and controller settings. LoadAll reads the settings file and then the progress file. For each,
 * it falls back to a .bak copy or to defaults when a file is missing or has no entries, and the
 * settings are then applied to the engine. Typed properties and Get/Set methods only read and
 * write the in-memory dictionaries; nothing reaches disk until Save is called for one file type.
 * Save refuses to run before that file has been loaded, keeps the previous valid file as .bak
 * while writing, re-reads what it wrote, and rolls back and reloads if the new file reads back
 * empty. The loaders and Save call each other during recovery, and the log text they build is
 * printed only at the end of LoadAll.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using System;
using System.Text;

/// <summary>
/// This class manages all the persisting data in Super Bunny Man. All entries are kept in dictionaries that save out to .yaml files, so they stay readable.
/// </summary>
public static class SaveLoad
{
    //We don't want our file to save them as flat out nothing in the dictionary
    //But also don't want to overwrite existing keys in the dictionary while loading
    private static Dictionary<string, string> SaveData = new Dictionary<string, string>();
    /// <summary>
    /// Holds every Settings.* key, while SaveData holds the PlayerData, LevelData and Config keys.
    /// Both dictionaries are reassigned, not merged, when their file is deserialized, so keys added
    /// in memory before a load are lost.
    /// </summary>
    private static Dictionary<string, string> SettingsData = new Dictionary<string, string>();

    //Set these to true when loaded; to prevent save functions from being called which would overwrite the existing keys in a bad way if the file hasn't been loaded first.
    private static bool SaveDataLoaded = false;
    /// <summary>
    /// Save checks the flag for the file type it is asked to write. The loaders set these flags
    /// just before their own Save calls, since those calls would otherwise abort.
    /// </summary>
    private static bool SettingsLoaded = false;

    /// <summary>
    /// Settings keys live in SettingsData. Every value is stored as the text of the typed value,
    /// e.g. a bool as "True" and an enum as its member name.
    /// </summary>
    private static string Key_Settings_ScreenWidth = "Settings.ScreenWidth";
    private static string Key_Settings_ScreenHeight = "Settings.ScreenHeight";
    private static string Key_Settings_RefreshRate = "Settings.RefreshRate";
    private static string Key_Settings_Fullscreen = "Settings.Fullscreen";
    private static string Key_Settings_Antialiasing = "Settings.Antialiasing";
    private static string Key_Settings_VSync = "Settings.VSync";
    private static string Key_Settings_FrameLimit = "Settings.FrameLimit";
    private static string Key_Settings_ShadowQuality = "Settings.ShadowQuality";
    private static string Key_Settings_ShadowResolution = "Settings.ShadowResolution";
    private static string Key_Settings_AmbientOcclusion = "Settings.AmbientOcclusion";
    private static string Key_Settings_VolumeMusic = "Settings.VolumeMusic";
    private static string Key_Settings_VolumeSound = "Settings.VolumeSound";
    private static string Key_Settings_ControllerVibrationP1 = "Settings.ControllerVibrationP1";
    private static string Key_Settings_ControllerVibrationP2 = "Settings.ControllerVibrationP2";
    private static string Key_Settings_ControllerVibrationP3 = "Settings.ControllerVibrationP3";
    private static string Key_Settings_ControllerVibrationP4 = "Settings.ControllerVibrationP4";

    /// <summary>
    /// Stored in SaveData, as are the Config keys below and the LevelData keys built by
    /// ConstructLevelKey.
    /// </summary>
    private static string Key_PlayerData_LastPlayedLevelCampaign = "PlayerData.LastPlayedLevelCampaign";

    /// <summary>
    /// Each game-mode config key is read by a GetConfig_ method that writes a default into SaveData
    /// on first read.
    /// </summary>
    private static string Key_Config_Deathmatch_LivesPerRound = "Config.Deathmatch.LivesPerRound";
    private static string Key_Config_Deathmatch_CrunchyNecks = "Config.Deathmatch.CrunchyNecks";
    private static string Key_Config_Deathmatch_SweatyHands = "Config.Deathmatch.SweatyHands";
    private static string Key_Config_Deathmatch_ItemSpawnRate = "Config.Deathmatch.ItemSpawnRate";
    private static string Key_Config_BallGame_PointsToWin = "Config.BallGame.PointsToWin";
    private static string Key_Config_BallGame_CrunchyNecks = "Config.BallGame.CrunchyNecks";
    private static string Key_Config_BallGame_SweatyHands = "Config.BallGame.SweatyHands";
    private static string Key_Config_CarrotGrab_RoundTime = "Config.CarrotGrab.RoundTime";
    private static string Key_Config_CarrotGrab_CrunchyNecks = "Config.CarrotGrab.CrunchyNecks";
    private static string Key_Config_CarrotGrab_SweatyHands = "Config.CarrotGrab.SweatyHands";

    /// <summary>
    /// True once both load methods have set their flags; nothing here sets either flag back to
    /// false.
    /// </summary>
    public static bool Loaded { get { return SaveDataLoaded && SettingsLoaded; } }
    /// <summary>
    /// The backup path is this path plus ".bak". A file found with no entries is renamed to this
    /// path plus "_INVALID_" and a UTC file-time stamp, so every rename gets a distinct name.
    /// </summary>
    private static string Path_SaveData { get { return Application.persistentDataPath + "/SBM_SaveData.sav"; } }
    private static string Path_Settings { get { return Application.persistentDataPath + "/SBM_Settings.set"; } }

    /// <summary>
    /// Accumulates load and save messages. LoadAll replaces it with a header line, so anything
    /// logged before that is dropped, and only LoadAll passes it to Debug.Log.
    /// </summary>
    private static string logString;
    private static void Log(string s)
    {
        // Each entry goes on its own line, prefixed with seconds since startup, e.g. "(3.25):
        // Saving file: Settings...". Concatenation treats a still-null logString as empty, so
        // logging before LoadAll does not throw.
        logString += "\n(" + Time.realtimeSinceStartup + "): " + s;
    }

    /// <summary>
    /// Writes one dictionary to its file in stages: guard, serialize, back up, write, verify, and
    /// on a failed check restore the backup and reload. Every abort only logs and returns, so the
    /// caller cannot tell whether the save happened.
    /// </summary>
    public static void Save(SBMFileType sbmFileType)
    {
        Log("Saving file: " + sbmFileType + "...");

        // Each file type is guarded by its own flag, so settings can be saved while progress data
        // is still unloaded and the other way round. Saving before loading would write a
        // dictionary that lacks the keys still on disk.
        if ((!SaveDataLoaded && sbmFileType == SBMFileType.SaveData) ||
            !SettingsLoaded && sbmFileType == SBMFileType.Settings)
        {
            Log("WARNING! SAVE ABORTED! Something attempted to overwrite the [" + sbmFileType + "] file before Load() was called.");
            return;
        }

        // For a file type outside the two cases, dictionary stays this empty instance and path
        // stays empty, so the Count check below ends the save.
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        string path = "";
        switch (sbmFileType)
        {
            case SBMFileType.SaveData:
                dictionary = SaveData;
                path = Path_SaveData;
                break;
            case SBMFileType.Settings:
                dictionary = SettingsData;
                path = Path_Settings;
                break;
            default:
                break;
        }

        // An empty dictionary is never written, because the loaders treat a file with no entries
        // as corrupted and rename it aside.
        if (dictionary.Count == 0)
        {
            Log("WARNING! SAVE ABORTED! There are no entries in this dictionary!");
            return;
        }

        //Serialization
        bool success;
        // Serialization runs before any file is touched, so a failure here leaves both the data
        // file and its backup as they were.
        string serString = SerializeDictionary(dictionary, out success);
        if (success)
        {
            Log("SerializeDictionary to string successful.");
        }
        else
        {
            Log("SerializeDictionary failed. We will try again on next save.");
            return;
        }

        //Back up previous save data file if it's still valid
        Log("Checking if current data file is valid for making a backup...");
        // Only one backup generation is kept: a valid current file replaces whatever .bak already
        // exists.
        string backupPath = path + ".bak";
        bool backupMade = false;
        if (File.Exists(path))
        {
            // A current file that reads back empty is left in place and overwritten below. Any
            // older .bak is kept, but backupMade stays false, so that .bak is not restored if this
            // write fails validation.
            if (FileContainsValidData(path))
            {
                Log("Current data file valid. Creating backup...");

                //Move file existing file to .bak path
                try
                {
                    // The old backup is deleted first because File.Move throws when the
                    // destination exists. Between the move and the write below, the data file is
                    // absent; the loaders handle that state by moving .bak back to the main path.
                    if (File.Exists(backupPath))
                        File.Delete(backupPath);
                    File.Move(path, backupPath);
                    backupMade = true;
                }
                catch (Exception e)
                {
                    // If the move fails, nothing has been written yet, so the existing data file
                    // is still in place.
                    Log("WARNING! SAVE ABORTED! Backing up of data file failed with exception: " + e.Message);
                    return;
                }
            }
            else
            {
                Log("WARNING! Current data file is corrupted; We will not make a backup of this.");
                backupMade = false;
            }
        }
        else
        {
            // This is the first save for this file type, e.g. right after a loader generated
            // defaults.
            Log("No previous data file exists to backup! Continuing...");
        }

        //Write file
        File.WriteAllText(path, serString);

        //Verify file is not corrupted
        bool validSave = FileContainsValidData(path);

        // The check re-reads the file from disk instead of trusting serString, so text the
        // deserializer rejects, or that parses to no entries, is caught. An exception thrown by
        // the write above is not caught and goes to the caller. If a backup was moved aside and no
        // data file remains, the next load restores it.
        if (validSave)
        {
            Log("File validated.");
            Log(sbmFileType + " file saved successfully.");
        }
        else
        {
            // At this point the dictionary in memory still holds the unsaved values. The reload
            // below replaces them with whatever is on disk.
            Log("WARNING! SAVE ABORTED! Validation failed. Reverting to backup...");

            //Revert to backup if one was made.
            if (backupMade)
            {
                //Move backup back to original path
                try
                {
                    Log("Restoring backup of previous data file...");
                    // The written file failed validation but still exists, so it must be removed
                    // before the backup can be moved onto its path.
                    if (File.Exists(path))
                        File.Delete(path);
                    File.Move(backupPath, path);
                }
                catch (Exception e)
                {
                    // Returning here skips the reload, so the in-memory dictionary keeps values
                    // that are not on disk.
                    Log("WARNING! BACKUP RESTORE FAILED! Backup may need to be restored manually (remove .bak from the filename). Exception: " + e.Message);
                    return;
                }
            }

            //Reload the data file so the dictionary in memory matches what is on disk.
            switch (sbmFileType)
            {
                // The loaders may call Save again: a remaining file that reads back empty is
                // renamed aside, and then the .bak contents or defaults are written. Save and the
                // loaders can therefore recurse through each other. Reloading settings also runs
                // ApplySettings again.
                case SBMFileType.SaveData:
                    LoadSaveData();
                    break;
                case SBMFileType.Settings:
                    LoadSettings();
                    break;
                default:
                    break;
            }
        }

    }

    /// <summary>
    /// Parses YAML text into a dictionary and never throws. A parse error is logged and yields an
    /// empty dictionary, and a null result is replaced the same way. Callers treat Count == 0 as
    /// invalid, so malformed and empty files are handled alike.
    /// </summary>
    private static Dictionary<string, string> DeserializeString(string serString)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        StringReader reader = new StringReader(serString);
        // A new deserializer is built for each call with the camel-case convention, while the
        // serializer in SerializeDictionary is built without one.
        var deserializer = new DeserializerBuilder()
            .WithNamingConvention(new CamelCaseNamingConvention())
            .Build();

        try
        {
            // On an exception the assignment never happens, so the empty dictionary created above
            // is returned.
            dictionary = deserializer.Deserialize<Dictionary<string, string>>(reader);
        }
        catch (Exception e)
        {
            Log("ERROR! Attempted to DeserializeString to dictionary but an exception was thrown. Exception message: " + e.Message);
        }

        // This guard lets every caller read Count without its own null check.
        if (dictionary == null)
            dictionary = new Dictionary<string, string>();

        return dictionary;
    }

    /// <summary>
    /// Converts the dictionary to YAML text. The out parameter reports whether an exception
    /// occurred, and on failure the returned text is empty.
    /// </summary>
    private static string SerializeDictionary(Dictionary<string, string> dictionary, out bool success)
    {
        StringBuilder builder = new StringBuilder();
        StringWriter writer = new StringWriter(builder);

        var serializer = new Serializer();
        string serString = "";
        try
        {
            // Any exception from the serializer is caught, so Save decides what to do from success
            // alone.
            serializer.Serialize(writer, dictionary);
            serString = builder.ToString();
            success = true;
        }
        catch (Exception e)
        {
            Log("ERROR! Attempted to SerializeDictionary to string but an exception was thrown. Exception message: " + e.Message);
            serString = "";
            success = false;
        }

        return serString;
    }

    /// <summary>
    /// A file counts as valid when it parses to at least one entry, which is the same test the
    /// loaders apply. Anything Save accepts is therefore accepted on the next load. The path must
    /// exist, since File.ReadAllText throws for a missing file; Save checks for the file or writes
    /// it before calling this.
    /// </summary>
    private static bool FileContainsValidData(string path)
    {
        //Read again
        return (DeserializeString(File.ReadAllText(path)).Count > 0);
    }

#region Private Load Functions

    /// <summary>
    /// Fills SaveData from disk, trying in order the current file, the .bak when the current file
    /// has no entries, and finally a fresh dictionary with defaults. A file with no entries is
    /// renamed aside, so it is never read again and never overwritten.
    /// </summary>
    private static void LoadSaveData()
    {
        Log("Loading data file: [CloudData]...");

        // Stays true unless a file with entries is loaded. The backup branch returns early instead
        // of clearing it.
        bool createNewDataFile = true;
        //A backup without its data file (a save stopped between the backup and the write) is restored first.
        if (!File.Exists(Path_SaveData) && File.Exists(Path_SaveData + ".bak"))
            File.Move(Path_SaveData + ".bak", Path_SaveData);

        //Check if save file exists, and attempt to populate save dictionary
        if (File.Exists(Path_SaveData))
        {
            //Deserialize
            SaveData = DeserializeString(File.ReadAllText(Path_SaveData));

            // Count is zero both for a file that fails to parse and for one that parses to no
            // keys, e.g. an empty file.
            if (SaveData.Count == 0)
            {
                //If the file is empty for some reason, then it's possibly a corrupted file so we should rename it
                string invalidFilename = Path_SaveData + "_INVALID_" + DateTime.UtcNow.ToFileTimeUtc();
                Log("File contains no valid entries, possibly corrupted. Renaming file so that it won't be used (new path is: " + invalidFilename + ").");
                // Renaming frees the main path, so the Save called below finds no current file and
                // makes no backup. The .bak itself is left where it is.
                File.Move(Path_SaveData, invalidFilename);

                //See if backup exists, otherwise let's create a new file.
                if (File.Exists(Path_SaveData + ".bak"))
                {
                    Log("Attempting to load previous backup file...");

                    //Deserialize
                    SaveData = DeserializeString(File.ReadAllText(Path_SaveData + ".bak"));

                    if (SaveData.Count != 0)
                    {
                        //Backup valid! Save it as new.
                        Log("Backup loaded successfully. Saving as new file...");
                        // The flag must be set before Save, which otherwise aborts. The early
                        // return also skips the final "Loading complete" log line.
                        SaveDataLoaded = true;
                        Save(SBMFileType.SaveData);
                        return;
                    }
                    else
                    {
                        // Execution falls through with createNewDataFile still true, so the
                        // defaults below are used. SaveData is not cleared first, so whatever the
                        // failed read returned stays in place.
                        Log("Backup load failed. Backup possibly also corrupted...");
                    }
                }
            }
            else
            {
                // Only this branch keeps the file as it is on disk; nothing is saved.
                Log("Deserialized file: " + Path_SaveData + ". File contains " + SaveData.Count + " entries.");
                createNewDataFile = false;
            }
        }

        // Reached when no file exists, or when both the file and its backup had no entries.
        if (createNewDataFile)
        {
            // This message is also logged when a file existed but it and its backup were
            // unreadable.
            Log("No SBM_SaveData.sav file exists. Generating new one...");

            //Create if a brand new save!
            //Place default settings in dictionary.
            LastPlayedStoryLevel = 1;

            // The property setter above adds the single default key, which keeps the dictionary
            // non-empty so Save does not abort. The flag is set first for the same reason.
            SaveDataLoaded = true;
            Save(SBMFileType.SaveData);
        }

        // Set on every path that reaches here, including when the Save above aborted or failed
        // validation.
        SaveDataLoaded = true;

        Log("Loading complete.");
    }

    /// <summary>
    /// Follows the same recovery order as LoadSaveData, except that a restored backup does not
    /// return early. Execution always continues, so ApplySettings runs on every path.
    /// </summary>
    private static void LoadSettings()
    {
        Log("Loading data file: [LocalData]...");

        bool createNewDataFile = true;

        //A backup without its data file (a save stopped between the backup and the write) is restored first.
        if (!File.Exists(Path_Settings) && File.Exists(Path_Settings + ".bak"))
            File.Move(Path_Settings + ".bak", Path_Settings);

        //Check if save file exists, and attempt to populate save dictionary
        if (File.Exists(Path_Settings))
        {
            //Deserialize
            SettingsData = DeserializeString(File.ReadAllText(Path_Settings));

            // Corrupted settings are handled as in LoadSaveData: renamed aside, then the .bak is
            // tried.
            if (SettingsData.Count == 0)
            {
                //If the file is empty for some reason, then it's possibly a corrupted file so we should rename it
                string invalidFilename = Path_Settings + "_INVALID_" + DateTime.UtcNow.ToFileTimeUtc();
                Log("File contains no valid entries, possibly corrupted. Renaming file so that it won't be used (new path is: " + invalidFilename + ").");
                File.Move(Path_Settings, invalidFilename);

                //See if backup exists, otherwise let's create a new file.
                if (File.Exists(Path_Settings + ".bak"))
                {
                    Log("Attempting to load previous backup file...");

                    //Deserialize
                    SettingsData = DeserializeString(File.ReadAllText(Path_Settings + ".bak"));

                    // A valid backup is written back to the main path by Save before the settings
                    // are applied.
                    if (SettingsData.Count != 0)
                    {
                        //Backup valid! Save it as new.
                        Log("Backup loaded successfully. Saving as new file...");
                        SettingsLoaded = true;
                        Save(SBMFileType.Settings);
                        // Clearing this flag, instead of returning, skips the defaults while still
                        // reaching ApplySettings.
                        createNewDataFile = false;
                    }
                    else
                    {
                        Log("Backup load failed. Backup possibly also corrupted...");
                    }
                }
            }
            else
            {
                Log("Deserialized file: " + Path_Settings + ". File contains " + SettingsData.Count + " entries.");
                createNewDataFile = false;
            }
        }

        if (createNewDataFile)
        {
            Log("No SBM_Settings.set file exists. Generating new one...");

            //Create if a brand new save!
            //Place default settings in dictionary.
            Resolution maxResolution = Screen.resolutions.Last();
            // New-file defaults take the last entry of Screen.resolutions, and LINQ Last throws on
            // an empty array. The resolution getters use Screen.currentResolution instead when a
            // key is missing later.
            Settings_ScreenWidth = maxResolution.width;
            Settings_ScreenHeight = maxResolution.height;
            Settings_RefreshRate = maxResolution.refreshRate;
            Settings_Fullscreen = true;
            Settings_Antialiasing = 2;
            Settings_AmbientOcclusion = true;
            Settings_VSync = 0;
            Settings_FrameLimit = 144;
            Settings_ShadowQuality = ShadowQualitySetting.VeryHigh;
            Settings_ShadowResolution = ShadowResolution.VeryHigh; //VeryHigh, = 3 count
            Settings_VolumeMusic = 100;
            Settings_VolumeSound = 100;
            Settings_ControllerVibration_P1 = true;
            Settings_ControllerVibration_P2 = true;
            Settings_ControllerVibration_P3 = true;
            Settings_ControllerVibration_P4 = true;

            // Every setter above changed memory only. This Save writes those values, after setting
            // the flag that Save checks.
            SettingsLoaded = true;
            Save(SBMFileType.Settings);
        }

        // Set again on every path, including the valid-file and backup branches that skipped the
        // block above.
        SettingsLoaded = true;

        // Runs on every path, including after defaults. The getters it calls add any key still
        // missing, and the volume getters may save the file again.
        ApplySettings();

        Log("Settings loaded and applied.");
    }

    /// <summary>
    /// Entry point for loading: settings go first, so display and audio are applied before progress
    /// data is read. Calling this again rereads both files and replaces the in-memory dictionaries
    /// with what is on disk whenever a file has entries.
    /// </summary>
    public static void LoadAll()
    {
        // Resets the log, so messages recorded before this call are dropped.
        logString = "---Super Bunny Man V" + Application.version + ", Date(UTC): " + DateTime.UtcNow + "---";

        LoadSettings();
        // There is no check between the two loads, so a problem in the first one only shows in the
        // log unless it throws.
        LoadSaveData();

        logString += "\n----------------";

        // The whole session log is sent as a single Debug.Log entry.
        Debug.Log(logString);
    }

#endregion

#region Database accessors/setters

    //UTILITY

    private static void OverwriteKeyValue(Dictionary<string, string> dataStore, string key, string value)
    {
        //Key doesn't exist; create new key, otherwise overwrite.
        if (!dataStore.ContainsKey(key))
        {
            // Adding and overwriting end in the same dictionary state; the branch only changes the
            // log wording. Nothing is written to disk here.
            dataStore.Add(key, value);
            // The store is named by reference comparison, so any dictionary other than SaveData is
            // logged as LocalData.
            Log("Added new key [" + key + "] to data store [" + (dataStore == SaveData ? "CloudData" : "LocalData") + "] with value: " + value);
        }
        else
        {
            dataStore[key] = value;
            Log("Overwrote key [" + key + "] in data store [" + (dataStore == SaveData ? "CloudData" : "LocalData") + "] with value: " + value);
        }
    }

    //CloudData/LevelData

    private static string ConstructLevelKey(string LevelID, LevelDataKeyType keyType)
    {
        // Builds keys such as "LevelData.3.TimeRecord_ms" for LevelID "3". Campaign indices are
        // turned into strings first, so index 3 and a level ID of "3" share the same keys.
        return "LevelData." + LevelID+ "." + keyType.ToString();
    }

    //Returns null if key doesn't exist.
    private static string GetLevelData(string LevelID, LevelDataKeyType dataKeyType)
    {
        // Reads SaveData only and never adds a key, unlike the typed getters, which write
        // defaults.
        string key = ConstructLevelKey(LevelID, dataKeyType);

        // The key is rebuilt for the lookup; both calls produce the same string.
        if (SaveData.ContainsKey(key))
            return SaveData[ConstructLevelKey(LevelID, dataKeyType)];

        //No data; either level not played or badge and time record at 0.
        return null;
    }

    /// <summary>
    /// Stored as decimal text in SaveData. Reading a missing key writes 1 into memory. Reading a
    /// present key caps it at LevelManager.MaxLevelIndex with no lower bound, e.g. 12 with a
    /// maximum of 10 gives 10. int.Parse throws if the stored text is not a number.
    /// </summary>
    public static int LastPlayedStoryLevel
    {
        get
        {
            string key = Key_PlayerData_LastPlayedLevelCampaign;
            if (SaveData.ContainsKey(key))
            {
                int lastPlayedSlotIndex = int.Parse(SaveData[key]);
                return Mathf.Min(lastPlayedSlotIndex, LevelManager.MaxLevelIndex);
            }
            else
            {
                int defaultLastPlayed = 1;
                OverwriteKeyValue(SaveData, key, defaultLastPlayed.ToString());
                return defaultLastPlayed;
            }
        }
        set
        {
            // The setter stores the value as given; the cap is applied only when reading.
            OverwriteKeyValue(SaveData, Key_PlayerData_LastPlayedLevelCampaign, value.ToString());
        }
    }

    /// <summary>
    /// Overwrites the time unconditionally, so any comparison with the existing record has to
    /// happen before calling.
    /// </summary>
    public static void SetCampaignLevelTimeRecord(int CampaignIndex, int newRecord_ms)
    {
        OverwriteKeyValue(SaveData, ConstructLevelKey(CampaignIndex.ToString(), LevelDataKeyType.TimeRecord_ms), newRecord_ms.ToString());
    }

    /// <summary>
    /// In this overload, badge types other than TimeAttack and Carrot are stored under the
    /// Completion key. The campaign overload below maps CoopCompletion to its own key.
    /// </summary>
    public static void SetBadgeUnlocked_Level(string LevelID, BadgeType badgeType)
    {
        //BadgeType to LevelDataKeyType
        LevelDataKeyType levelDataKey = LevelDataKeyType.BadgeUnlocked_Completion;

        if (badgeType == BadgeType.TimeAttack)
            levelDataKey = LevelDataKeyType.BadgeUnlocked_TimeAttack;
        else if (badgeType == BadgeType.Carrot)
            levelDataKey = LevelDataKeyType.BadgeUnlocked_Carrot;

        // Unlocking writes "True", the text that BadgeIsUnlocked and GetStoryBadgeCount compare
        // against. No method here writes "False".
        OverwriteKeyValue(SaveData, ConstructLevelKey(LevelID, levelDataKey), true.ToString());
    }

    public static void SetBadgeUnlocked_CampaignLevel(int CampaignIndex, BadgeType badgeType)
    {
        //BadgeType to LevelDataKeyType
        LevelDataKeyType levelDataKey = LevelDataKeyType.BadgeUnlocked_Completion;

        if (badgeType == BadgeType.TimeAttack)
            levelDataKey = LevelDataKeyType.BadgeUnlocked_TimeAttack;
        else if (badgeType == BadgeType.Carrot)
            levelDataKey = LevelDataKeyType.BadgeUnlocked_Carrot;
        else if (badgeType == BadgeType.CoopCompletion)
            levelDataKey = LevelDataKeyType.BadgeUnlocked_CoopCompletion;

        OverwriteKeyValue(SaveData, ConstructLevelKey(CampaignIndex.ToString(), levelDataKey), true.ToString());
    }

    /// <summary>
    /// Counts every SaveData key whose name contains the Completion, TimeAttack or Carrot badge
    /// type name and whose value is "True". This covers all level IDs, not only campaign indices.
    /// Coop completion keys do not contain the Completion type name as a substring, so they are not
    /// counted.
    /// </summary>
    public static int GetStoryBadgeCount()
    {
        int storyBadgeCount = 0;

        foreach (KeyValuePair<string, string> item in SaveData)
        {
            if (!item.Key.Contains(LevelDataKeyType.BadgeUnlocked_Completion.ToString()) &&
                !item.Key.Contains(LevelDataKeyType.BadgeUnlocked_TimeAttack.ToString()) &&
                !item.Key.Contains(LevelDataKeyType.BadgeUnlocked_Carrot.ToString()))
            {
                continue;
            }

            // Values are compared as text, so only the exact string produced by true.ToString()
            // counts.
            if (item.Value == true.ToString())
                storyBadgeCount++;
        }

        return storyBadgeCount;
    }

    /// <summary>
    /// A missing key makes GetLevelData return null, which is not "True", so levels without data
    /// report every badge as locked.
    /// </summary>
    public static bool BadgeIsUnlocked(string LevelID, BadgeType badgeType)
    {
        //BadgeType to LevelDataKeyType
        LevelDataKeyType levelDataKey = LevelDataKeyType.BadgeUnlocked_Completion;

        // Any badge type not listed keeps the Completion default set above.
        switch (badgeType)
        {
            case BadgeType.Completion:
                levelDataKey = LevelDataKeyType.BadgeUnlocked_Completion;
                break;
            case BadgeType.Carrot:
                levelDataKey = LevelDataKeyType.BadgeUnlocked_Carrot;
                break;
            case BadgeType.TimeAttack:
                levelDataKey = LevelDataKeyType.BadgeUnlocked_TimeAttack;
                break;
            case BadgeType.CoopCompletion:
                levelDataKey = LevelDataKeyType.BadgeUnlocked_CoopCompletion;
                break;
        }

        //return key exists * key is true
        return (GetLevelData(LevelID, levelDataKey) == true.ToString());
    }

    /// <summary>
    /// Campaign indices share the string-ID key space through ToString.
    /// </summary>
    public static bool BadgeIsUnlocked(int storyLevelIndex, BadgeType badgeType)
    {
        return BadgeIsUnlocked(storyLevelIndex.ToString(), badgeType);
    }

    /// <summary>
    /// TryParse sets result to 0 whenever parsing fails, overriding the -1. A level with no stored
    /// record therefore returns 0, never -1.
    /// </summary>
    public static int GetLevelTimeRecord_ms(string LevelID)
    {
        int result = -1;
        int.TryParse(GetLevelData(LevelID, LevelDataKeyType.TimeRecord_ms), out result); //try parse on null returns 0
        return result;
    }

    public static int GetStoryLevelTimeRecord_ms(int StoryIndex)
    {
        return GetLevelTimeRecord_ms(StoryIndex.ToString());
    }

    //LocalData

    public static int Settings_ScreenWidth
    {
        // In every settings getter here, a missing key gets a default in memory only and that
        // default is returned, while a present key is parsed and throws if the text is malformed.
        // This default is the current screen resolution, not the last listed resolution used when
        // a new settings file is created.
        get
        {
            string key = Key_Settings_ScreenWidth;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return int.Parse(SettingsData[key]);
                }
                else
                {
                    int defaultValue = Screen.currentResolution.width;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_ScreenWidth, value.ToString());
        }
    }

    public static int Settings_ScreenHeight
    {
        get
        {
            string key = Key_Settings_ScreenHeight;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return int.Parse(SettingsData[key]);
                }
                else
                {
                    int defaultValue = Screen.currentResolution.height;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_ScreenHeight, value.ToString());
        }
    }

    public static int Settings_RefreshRate
    {
        get
        {
            string key = Key_Settings_RefreshRate;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return int.Parse(SettingsData[key]);
                }
                else
                {
                    int defaultValue = Screen.currentResolution.refreshRate;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_RefreshRate, value.ToString());
        }
    }

    public static bool Settings_Fullscreen
    {
        get
        {
            string key = Key_Settings_Fullscreen;
            {
                if (SettingsData.ContainsKey(key))
                {
                    // bool.Parse accepts "True" and "False" in any letter case, which covers what
                    // ToString writes.
                    return bool.Parse(SettingsData[key]);
                }
                else
                {
                    bool defaultValue = true;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_Fullscreen, value.ToString());
        }
    }

    public static int Settings_Antialiasing
    {
        get
        {
            string key = Key_Settings_Antialiasing;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return int.Parse(SettingsData[key]);
                }
                else
                {
                    int defaultValue = 2;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_Antialiasing, value.ToString());
        }
    }

    public static bool Settings_AmbientOcclusion
    {
        get
        {
            string key = Key_Settings_AmbientOcclusion;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return bool.Parse(SettingsData[key]);
                }
                else
                {
                    bool defaultValue = true;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_AmbientOcclusion, value.ToString());
        }
    }

    public static int Settings_VSync
    {
        get
        {
            string key = Key_Settings_VSync;
            {
                if (SettingsData.ContainsKey(key))
                {
                    // Stored as an int. ApplySettings clamps it to 0 or 1 before use, so a stored
                    // 2 acts as 1.
                    return int.Parse(SettingsData[key]);
                }
                else
                {
                    //Important to have this default at off!
                    int defaultValue = 0;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_VSync, value.ToString());
        }
    }

    public static int Settings_FrameLimit
    {
        get
        {
            string key = Key_Settings_FrameLimit;
            {
                if (SettingsData.ContainsKey(key))
                {
                    // ApplySettings treats 0 as no limit. Other values are clamped there to
                    // 30..240 and written back through the setter.
                    return int.Parse(SettingsData[key]);
                }
                else
                {
                    int defaultValue = 144;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_FrameLimit, value.ToString());
        }
    }

    public static bool Settings_ControllerVibration_P1
    {
        get
        {
            // Each of the four players has its own key, and ApplySettings copies them into slots 0
            // to 3 of ControllerVibration.VibrationSetting.
            string key = Key_Settings_ControllerVibrationP1;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return bool.Parse(SettingsData[key]);
                }
                else
                {
                    bool defaultValue = true;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_ControllerVibrationP1, value.ToString());
        }
    }

    public static bool Settings_ControllerVibration_P2
    {
        get
        {
            string key = Key_Settings_ControllerVibrationP2;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return bool.Parse(SettingsData[key]);
                }
                else
                {
                    bool defaultValue = true;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_ControllerVibrationP2, value.ToString());
        }
    }

    public static bool Settings_ControllerVibration_P3
    {
        get
        {
            string key = Key_Settings_ControllerVibrationP3;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return bool.Parse(SettingsData[key]);
                }
                else
                {
                    bool defaultValue = true;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_ControllerVibrationP3, value.ToString());
        }
    }

    public static bool Settings_ControllerVibration_P4
    {
        get
        {
            string key = Key_Settings_ControllerVibrationP4;
            {
                if (SettingsData.ContainsKey(key))
                {
                    return bool.Parse(SettingsData[key]);
                }
                else
                {
                    bool defaultValue = true;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_ControllerVibrationP4, value.ToString());
        }
    }

    public static ShadowQualitySetting Settings_ShadowQuality
    {
        get
        {
            string key = Key_Settings_ShadowQuality;
            {
                if (SettingsData.ContainsKey(key))
                {
                    // Enum.Parse reads the member name written by ToString and throws for a name
                    // that is not a member of the enum.
                    return (ShadowQualitySetting)System.Enum.Parse(typeof(ShadowQualitySetting), SettingsData[key]);
                }
                else
                {
                    ShadowQualitySetting defaultValue = ShadowQualitySetting.VeryHigh;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_ShadowQuality, value.ToString());
        }
    }

    public static ShadowResolution Settings_ShadowResolution
    {
        get
        {
            string key = Key_Settings_ShadowResolution;
            {
                if (SettingsData.ContainsKey(key))
                {
                    // ShadowResolution is Unity's own enum, so stored text must name one of its
                    // members.
                    return (ShadowResolution)System.Enum.Parse(typeof(ShadowResolution), SettingsData[key]);
                }
                else
                {
                    ShadowResolution defaultValue = ShadowResolution.VeryHigh;
                    OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                    return defaultValue;
                }
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_ShadowResolution, value.ToString());
        }
    }

    public static int Settings_VolumeMusic
    {
        get
        {
            string key = Key_Settings_VolumeMusic;
            // A missing key and a non-numeric value both go to the default branch. This getter
            // therefore does not throw on bad text, unlike most other settings getters.
            if (SettingsData.ContainsKey(key) && int.TryParse(SettingsData[key], out int result))
            {
                // Values from 1 to 9 are raised to 100 and saved at once, e.g. a stored 5 becomes
                // 100. Zero, negative values and values of 10 or more are returned unchanged.
                if (result < 10 && result > 0)
                {
                    result = 100;
                    OverwriteKeyValue(SettingsData, key, result.ToString());
                    // Unlike the other getters, this one calls Save, so reading it can write the
                    // settings file. Before settings are loaded, that Save aborts and only the
                    // in-memory value changes.
                    Save(SBMFileType.Settings);
                }
                return result;
            }
            else
            {
                int defaultValue = 100;
                OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                Save(SBMFileType.Settings);
                return defaultValue;
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_VolumeMusic, value.ToString());
        }
    }

    public static int Settings_VolumeSound
    {
        get
        {
            string key = Key_Settings_VolumeSound;
            // Follows the same rules as the music volume: a missing or unparsable value becomes
            // 100 and is saved, 1 to 9 becomes 100, and other values are returned unchanged.
            if (SettingsData.ContainsKey(key) && int.TryParse(SettingsData[key], out int result))
            {
                if (result < 10 && result > 0)
                {
                    result = 100;
                    OverwriteKeyValue(SettingsData, key, result.ToString());
                    Save(SBMFileType.Settings);
                }
                return result;
            }
            else
            {
                int defaultValue = 100;
                OverwriteKeyValue(SettingsData, key, defaultValue.ToString());
                Save(SBMFileType.Settings);
                return defaultValue;
            }
        }
        set
        {
            OverwriteKeyValue(SettingsData, Key_Settings_VolumeSound, value.ToString());
        }
    }

    /// <summary>
    /// Pushes the stored settings into Unity's Screen, QualitySettings and Application, the
    /// AudioManager instance and ControllerVibration. Each value is read through its getter, so a
    /// missing key is created with its default as a side effect.
    /// </summary>
    public static void ApplySettings()
    {
        Screen.SetResolution(Settings_ScreenWidth, Settings_ScreenHeight, Settings_Fullscreen, Settings_RefreshRate);
        QualitySettings.antiAliasing = Settings_Antialiasing;
        // Any stored value above 1 acts as 1 and any below 0 acts as 0; the stored value itself is
        // not changed.
        QualitySettings.vSyncCount = Mathf.Clamp(Settings_VSync, 0, 1);

        // Shadow resolution is applied whatever the quality level, including when shadows are
        // turned off.
        QualitySettings.shadowResolution = Settings_ShadowResolution;
        switch (Settings_ShadowQuality)
        {
            // Off leaves shadowCascades as it was; only the other levels set it.
            case ShadowQualitySetting.Off:
                QualitySettings.shadows = ShadowQuality.Disable;
                break;
            case ShadowQualitySetting.Low:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowCascades = 0;
                break;
            case ShadowQualitySetting.Medium:
                QualitySettings.shadows = ShadowQuality.All;
                QualitySettings.shadowCascades = 0;
                break;
            case ShadowQualitySetting.High:
                QualitySettings.shadows = ShadowQuality.All;
                QualitySettings.shadowCascades = 2;
                break;
            case ShadowQualitySetting.VeryHigh:
                QualitySettings.shadows = ShadowQuality.All;
                QualitySettings.shadowCascades = 4;
                break;
            default:
                break;

        }

        // A stored 0 means unlimited: -1 is the value Unity uses for the platform's default frame
        // rate.
        if (Settings_FrameLimit == 0)
        {
            Application.targetFrameRate = -1;
        }
        else
        {
            // Out-of-range limits are clamped and written back into SettingsData, e.g. 300 is
            // stored as 240 and 10 as 30. The change reaches disk only on a later Save.
            Settings_FrameLimit = Mathf.Clamp(Settings_FrameLimit, 30, 240);
            Application.targetFrameRate = Settings_FrameLimit;
        }

        // Volumes are passed as stored, 100 by default. The volume getters may save the settings
        // file during these calls.
        AudioManager.Instance.ApplySettings_Volume_Music(Settings_VolumeMusic);
        AudioManager.Instance.ApplySettings_Volume_Sound(Settings_VolumeSound);
        ControllerVibration.VibrationSetting[0] = Settings_ControllerVibration_P1;
        ControllerVibration.VibrationSetting[1] = Settings_ControllerVibration_P2;
        ControllerVibration.VibrationSetting[2] = Settings_ControllerVibration_P3;
        ControllerVibration.VibrationSetting[3] = Settings_ControllerVibration_P4;
    }

#endregion

#region Load/Save Config Defaults

    /// <summary>
    /// Game-mode config lives in SaveData, not SettingsData, so it is written by
    /// Save(SBMFileType.SaveData).
    /// </summary>
    public static void SetConfig_Deathmatch_LivesPerRound(int livesPerRound)
    {
        OverwriteKeyValue(SaveData, Key_Config_Deathmatch_LivesPerRound, livesPerRound.ToString());
    }

    public static void SetConfig_Deathmatch_CrunchyNecks(bool crunchyNecks)
    {
        OverwriteKeyValue(SaveData, Key_Config_Deathmatch_CrunchyNecks, crunchyNecks.ToString());
    }

    public static void SetConfig_Deathmatch_SweatyHands(bool sweatyHands)
    {
        OverwriteKeyValue(SaveData, Key_Config_Deathmatch_SweatyHands, sweatyHands.ToString());
    }

    public static void SetConfig_Deathmatch_ItemSpawnRate(DeathmatchItemSpawnRate itemSpawnRate)
    {
        OverwriteKeyValue(SaveData, Key_Config_Deathmatch_ItemSpawnRate, itemSpawnRate.ToString());
    }

    /// <summary>
    /// A missing key is filled with a default, here 10, through the setter, and then read again by
    /// calling this method. The second call always finds the key, so the recursion is one level
    /// deep. int.Parse throws on malformed text.
    /// </summary>
    public static int GetConfig_Deathmatch_LivesPerRound()
    {
        string key = Key_Config_Deathmatch_LivesPerRound;
        if (SaveData.ContainsKey(key))
        {
            return int.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_Deathmatch_LivesPerRound(10);

            return GetConfig_Deathmatch_LivesPerRound();
        }
    }

    public static bool GetConfig_Deathmatch_CrunchyNecks()
    {
        string key = Key_Config_Deathmatch_CrunchyNecks;
        if (SaveData.ContainsKey(key))
        {
            return bool.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_Deathmatch_CrunchyNecks(true);

            return GetConfig_Deathmatch_CrunchyNecks();
        }
    }

    public static bool GetConfig_Deathmatch_SweatyHands()
    {
        string key = Key_Config_Deathmatch_SweatyHands;
        if (SaveData.ContainsKey(key))
        {
            return bool.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_Deathmatch_SweatyHands(true);

            return GetConfig_Deathmatch_SweatyHands();
        }
    }

    public static DeathmatchItemSpawnRate GetConfig_Deathmatch_ItemSpawnRate()
    {
        string key = Key_Config_Deathmatch_ItemSpawnRate;
        if (SaveData.ContainsKey(key))
        {
            string itemSpawnRate = SaveData[key];
            // Enum.Parse throws if the stored text names no DeathmatchItemSpawnRate member. The
            // default written on first read is Normal.
            return (DeathmatchItemSpawnRate)System.Enum.Parse(typeof(DeathmatchItemSpawnRate), itemSpawnRate);
        }
        else
        {
            //Load Conductor's default
            SetConfig_Deathmatch_ItemSpawnRate(DeathmatchItemSpawnRate.Normal);

            return GetConfig_Deathmatch_ItemSpawnRate();
        }
    }

    /***** Save/Load Of BallGame Class Config variables *****/

    //BallGameConfig

    public static void SetConfig_BallGame_PointsToWin(int pointsToWin)
    {
        // Points are stored as given, with no range check. The getter defaults to 3 when no value
        // exists.
        OverwriteKeyValue(SaveData, Key_Config_BallGame_PointsToWin, pointsToWin.ToString());
    }

    public static void SetConfig_BallGame_CrunchyNecks(bool crunchyNecks)
    {
        OverwriteKeyValue(SaveData, Key_Config_BallGame_CrunchyNecks, crunchyNecks.ToString());
    }

    public static void SetConfig_BallGame_SweatyHands(bool sweatyHands)
    {
        OverwriteKeyValue(SaveData, Key_Config_BallGame_SweatyHands, sweatyHands.ToString());
    }

    /// <summary>
    /// Uses the same default-then-reread pattern as the deathmatch getters.
    /// </summary>
    public static int GetConfig_BallGame_PointsToWin()
    {
        string key = Key_Config_BallGame_PointsToWin;
        if (SaveData.ContainsKey(key))
        {
            return int.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_BallGame_PointsToWin(3);

            return GetConfig_BallGame_PointsToWin();
        }
    }

    public static bool GetConfig_BallGame_CrunchyNecks()
    {
        string key = Key_Config_BallGame_CrunchyNecks;
        if (SaveData.ContainsKey(key))
        {
            return bool.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_BallGame_CrunchyNecks(true);

            return GetConfig_BallGame_CrunchyNecks();
        }
    }

    public static bool GetConfig_BallGame_SweatyHands()
    {
        string key = Key_Config_BallGame_SweatyHands;
        if (SaveData.ContainsKey(key))
        {
            return bool.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_BallGame_SweatyHands(true);

            return GetConfig_BallGame_SweatyHands();
        }
    }

    /***** Save/Load Of CarrotGrab Class Config variables *****/

    public static void SetConfig_CarrotGrab_CrunchyNecks(bool crunchyNecks)
    {
        OverwriteKeyValue(SaveData, Key_Config_CarrotGrab_CrunchyNecks, crunchyNecks.ToString());
    }

    public static void SetConfig_CarrotGrab_SweatyHands(bool sweatyHands)
    {
        OverwriteKeyValue(SaveData, Key_Config_CarrotGrab_SweatyHands, sweatyHands.ToString());
    }

    public static void SetConfig_CarrotGrab_RoundTime(int seconds)
    {
        // Stored as given, with no range check; the getter defaults to 90 when no value exists.
        OverwriteKeyValue(SaveData, Key_Config_CarrotGrab_RoundTime, seconds.ToString());
    }

    /// <summary>
    /// Every CarrotGrab flag defaults to true on first read, like the flags of the other modes.
    /// </summary>
    public static bool GetConfig_CarrotGrab_CrunchyNecks()
    {
        string key = Key_Config_CarrotGrab_CrunchyNecks;
        if (SaveData.ContainsKey(key))
        {
            return bool.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_CarrotGrab_CrunchyNecks(true);

            return GetConfig_CarrotGrab_CrunchyNecks();
        }
    }

    public static bool GetConfig_CarrotGrab_SweatyHands()
    {
        string key = Key_Config_CarrotGrab_SweatyHands;
        if (SaveData.ContainsKey(key))
        {
            return bool.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_CarrotGrab_SweatyHands(true);

            return GetConfig_CarrotGrab_SweatyHands();
        }
    }

    public static int GetConfig_CarrotGrab_RoundTime()
    {
        string key = Key_Config_CarrotGrab_RoundTime;
        if (SaveData.ContainsKey(key))
        {
            return int.Parse(SaveData[key]);
        }
        else
        {
            //Load Conductor's default
            SetConfig_CarrotGrab_RoundTime(90);

            // The default is written into SaveData before the reread, so the next progress Save
            // persists it even if the player never changes it.
            return GetConfig_CarrotGrab_RoundTime();
        }
    }

#endregion
}
