using System;
using System.IO;
using System.Windows;
using Jaldenex;

/// <summary>
/// Start-up and maintenance steps shared by the program and its helper processes: the strings,
/// the saved settings with their command index, and the two steps AppEnvironment.StartMaintenance
/// runs every 30 minutes.
/// </summary>
internal static class Bootstrap
{
    /// <summary>ImagesCache downloads an image again once its file is older than this.</summary>
    private static readonly TimeSpan ImageLifetime = TimeSpan.FromDays(5);

    /// <summary>Adds the strings dictionary to the application resources, where GetResource finds the program's strings.</summary>
    public static void InitializeLocalization()
    {
        Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Ixrelio;component/Resources/Strings.xaml", UriKind.Relative) });
    }

    /// <summary>
    /// Loads Save.json into the settings and then fills the command index from their packs (the
    /// index's own task). False when Save.json does not load: it is logged, and no save goes over
    /// the file.
    /// </summary>
    public static bool LoadSettings(SettingsManager settings, CommandIndex index, Logger logger)
    {
        try
        {
            settings.LoadGlobalSettings();
        }
        catch (Exception e)
        {
            logger.Log(e, LogLevel.Normal);
            return false;
        }
        index.Initialize();
        return true;
    }

    /// <summary>Deletes cached images that ImagesCache no longer uses because they are out of date.</summary>
    public static void RunCleanup()
    {
        foreach (string file in Directory.GetFiles(AppEnvironment.ImagesFolder, "*", SearchOption.AllDirectories))
        {
            if (DateTime.Now - File.GetLastWriteTime(file) > ImageLifetime)
                Try.DeleteFile(file);
        }
    }

    /// <summary>Collects garbage and trims the process working set.</summary>
    public static void RunHousekeeping()
    {
        MemoryHelper.FlushMemory();
    }
}
