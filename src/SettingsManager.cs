/*
 * Owns the global program settings and the per-device settings and moves them between memory and
 * two JSON files. Initialize must run first: it sets the logger, both paths and the backup
 * manager, then loads the device file. Global loading resets every section, overlays the file,
 * migrates and fills gaps. A global load that throws sets a flag that blocks SaveGlobalSettings.
 * Each save writes only when the serialized text differs from the file, and a written global save
 * is followed by a backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Jaldenex;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class SettingsManager : Jaldenex.ViewModelBase
{
    private Logger logger;
    /// <summary>
    /// Set by ImportBackup and cleared by the next LoadGlobalSettings, which then drops events
    /// whose ResultDate has passed.
    /// </summary>
    private bool isBackupImported;
    private BackupFileManager backupManager;
    private string globalSaveFilePath;
    private string deviceSaveFilePath;
    private bool isSettingsLoadInvoked;
    private Task<bool> currentLoadTask;
    /// <summary>
    /// True from just before the global file is read until migration finishes; it stays true if
    /// reading, parsing or migration throws.
    /// </summary>
    private bool isGlobalLoadFailed;
    private readonly ProgramSettings global = new ProgramSettings();
    private readonly DeviceSettings device = new DeviceSettings();

    public string GlobalSaveFilePath
    {
        get => globalSaveFilePath;
        private set { globalSaveFilePath = value; }
    }
    public string DeviceSaveFilePath
    {
        get => deviceSaveFilePath;
        private set { deviceSaveFilePath = value; }
    }
    public bool IsSettingsLoadInvoked
    {
        get => isSettingsLoadInvoked;
        private set { isSettingsLoadInvoked = value; }
    }
    public Task<bool> CurrentLoadTask
    {
        get => currentLoadTask;
        set { currentLoadTask = value; }
    }
    public void Initialize(Logger logger, string globalFilePath, string deviceFilePath, string backupFolder)
    {
        this.logger = logger;
        GlobalSaveFilePath = globalFilePath;
        DeviceSaveFilePath = deviceFilePath;
        backupManager = new BackupFileManager(backupFolder, GlobalSaveFilePath, 200);
        LoadDeviceSettings();
    }
    /// <summary>
    /// Built anew on each access. Reset and fill run over the sections in this order, and Device is
    /// not among them.
    /// </summary>
    private IEnumerable<SettingsSection> Settings => new SettingsSection[] { Global.Recognition, Global.Speech, Global.TextTyping, Global.User, Global.Data };

    public ProgramSettings Global => global;
    public DeviceSettings Device => device;
    public MainData Main => Device.Main;
    public RecognitionSettings Recognition => Global.Recognition;
    public VoiceInputSettings Speech => Global.Speech;
    public TextCorrectionSettings TextTyping => Global.TextTyping;
    public UserExperienceSettings User => Global.User;
    public ScriptDocument Data => Global.Data;
    public void FillAllMissingDefaults()
    {
        foreach (var section in Settings)
        {
            section.FillMissingDefaults();
        }
    }
    public void ResetAllToDefaults()
    {
        foreach (var section in Settings)
        {
            section.ResetToDefaults();
        }
    }
    public bool ImportBackup()
    {
        var dialog = new OpenFileDialog
        {
            InitialDirectory = backupManager.BackupFolder,
            Multiselect = false,
            Filter = "Save Backup|*.ixrelio;*.json"
        };
        // ShowDialog returns a nullable bool, so Cancel and a null result both return false. The
        // settings in memory are not reloaded here.
        if (dialog.ShowDialog() == true)
        {
            backupManager.Restore(dialog.FileName);
            isBackupImported = true;
            return true;
        }

        return false;
    }
    public void LoadDeviceSettings()
    {
        try
        {
            // Resetting first means properties missing from the file keep their defaults, since
            // PopulateObject only assigns what the JSON contains.
            Device.Main.ResetToDefaults();
            if (!File.Exists(DeviceSaveFilePath))
            {
                return;
            }

            JsonConvert.PopulateObject(File.ReadAllText(DeviceSaveFilePath), Device);
        }
        catch (Exception exception)
        {
            // Errors are logged and swallowed, so a parse that fails midway can leave Device
            // partly populated.
            logger.Log(exception, LogLevel.Normal);
        }
    }
    public void SaveDeviceSettings()
    {
        try
        {
            var json = JsonConvert.SerializeObject(Device);
            if (File.Exists(DeviceSaveFilePath))
            {
                var text = File.ReadAllText(DeviceSaveFilePath);
                // An identical string means nothing changed, so the write is skipped.
                if (json == text)
                {
                    return;
                }
            }

            File.WriteAllText(DeviceSaveFilePath, json);
        }
        catch (Exception exception)
        {
            logger.Log(exception, LogLevel.Normal);
        }
    }

    public bool LoadGlobalSettings()
    {
        IsSettingsLoadInvoked = true;
        // Defaults are applied before the file is read so absent keys fall back to them. With no
        // file, the defaults stand and the method reports true.
        ResetAllToDefaults();
        if (!File.Exists(GlobalSaveFilePath))
        {
            return true;
        }

        // Unlike the device load, exceptions here are not caught and propagate to the caller; until
        // a load succeeds, SaveGlobalSettings keeps the file that did not load.
        isGlobalLoadFailed = true;
        JsonConvert.PopulateObject(File.ReadAllText(GlobalSaveFilePath), Global);
        UpdateMigrationVersion.Migrate(Data);
        isGlobalLoadFailed = false;
        FillAllMissingDefaults();
        if (isBackupImported)
        {
            isBackupImported = false;
            // ToArray copies the matching events before RemoveRange removes them from the same
            // collection.
            Data.Events.RemoveRange(Data.Events.Where(e => e.ResultDate < DateTime.Now).ToArray());
        }

        return true;
    }

    public bool SaveGlobalSettings()
    {
        if (isGlobalLoadFailed)
        {
            return false;
        }

        try
        {
            var json = JsonConvert.SerializeObject(Global);
            if (File.Exists(GlobalSaveFilePath))
            {
                var text = File.ReadAllText(GlobalSaveFilePath);
                if (json == text)
                {
                    // False here means nothing was written, the same result as a blocked or failed
                    // save.
                    return false;
                }
            }

            File.WriteAllText(GlobalSaveFilePath, json);
            // A backup is taken only after a write that changed the file.
            backupManager.Backup();
            return true;
        }
        catch (Exception exception)
        {
            logger.Log(exception, LogLevel.Normal);
        }
        return false;
    }
}
