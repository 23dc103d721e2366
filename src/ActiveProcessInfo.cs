/// <summary>
/// The process that owns the foreground window, as read by the last Refresh or Capture. Names are
/// process names without ".exe" ("notepad", "chrome"); settings list them the same way, and a
/// trailing ".exe" in a setting is ignored.
/// </summary>
internal static class ActiveProcessInfo
{
    /// <summary>
    /// Name of the foreground process, or null when there is no foreground window or its process
    /// cannot be read.
    /// </summary>
    public static string ProcessName { get; private set; }

    /// <summary>
    /// ProcessName in lower case, compared with browser process names such as "chrome" or
    /// "firefox".
    /// </summary>
    public static string activeBrowserName { get; private set; }

    /// <summary>
    /// The restriction entry that the last successful MatchesRestriction call matched.
    /// </summary>
    public static string MatchedRestriction { get; private set; }

    /// <summary>
    /// Reads the process of the current foreground window through WindowsHelper.
    /// </summary>
    public static void Refresh()
    {
        WindowsHelper.UpdateForegroundProcess();
        ProcessName = WindowsHelper.ForegroundProcessName == null ? null : WindowsHelper.ForegroundProcessBaseName;
        activeBrowserName = ProcessName?.ToLowerInvariant();
    }

    /// <summary>
    /// True when the foreground process is the given program.
    /// </summary>
    public static bool CheckIfTargetWindowIsActive(string program)
    {
        return IsForegroundProcess(program);
    }

    /// <summary>
    /// True when the foreground process is the given restriction entry; the entry is then kept in
    /// MatchedRestriction for the message that reports the restriction.
    /// </summary>
    public static bool MatchesRestriction(string restriction)
    {
        if (!IsForegroundProcess(restriction))
        {
            return false;
        }

        MatchedRestriction = restriction;
        return true;
    }

    private static bool IsForegroundProcess(string program)
    {
        return ProcessName != null && !string.IsNullOrWhiteSpace(program)
            && WindowsHelper.RunningProcessEquals(ProcessName, program.Trim());
    }
}
