using System;
using System.Linq;

/// <summary>
/// Reads the command-line switches AppEnvironment defines and hands each to its owner. App.Main
/// fills the owners in; the reading itself needs no window and no service, so -localSite reaches
/// AppEnvironment before anything touches AppBootstrap.
/// </summary>
internal class StartSwitches
{
    /// <summary>-localSite: AppEnvironment.ResetBaseUrl.</summary>
    public Action LocalSite;
    /// <summary>-log: shows verbose entries in the log viewer.</summary>
    public Action Log;
    /// <summary>-restarted: the process was started again by the updater or the setup.</summary>
    public Action Restarted;
    /// <summary>-hooks: the global keyboard and mouse hooks process.</summary>
    public Action Hooks;
    /// <summary>-handler, -cpu, -memory: the performance watchdog process.</summary>
    public Action Handler;
    /// <summary>-uninstall: removes the installed program.</summary>
    public Action Uninstall;
    /// <summary>Started by a browser as its native messaging host.</summary>
    public Action NativeHost;

    /// <summary>The text after -phrase, handled as a recognized phrase once the program runs; null without the switch.</summary>
    public string Phrase { get; private set; }

    /// <summary>
    /// Hands the switches in args to their owners. Returns false when one of the helper processes
    /// (-hooks, -handler/-cpu/-memory, -uninstall, the browser's native host) ran instead of the
    /// program, so no window opens.
    /// </summary>
    public bool Run(string[] args)
    {
        if (args.Contains(AppEnvironment.LocalSiteArgument))
            LocalSite?.Invoke();
        if (args.Contains(AppEnvironment.LogArgument))
            Log?.Invoke();
        if (args.Contains(AppEnvironment.RestartedArgument))
            Restarted?.Invoke();

        int phraseIndex = Array.IndexOf(args, AppEnvironment.PhraseArgument);
        if (phraseIndex >= 0 && phraseIndex + 1 < args.Length)
            Phrase = args[phraseIndex + 1];

        if (args.Contains(AppEnvironment.HooksArgument))
        {
            Hooks?.Invoke();
            return false;
        }
        if (args.Contains(AppEnvironment.HandlerArgument) || args.Contains(AppEnvironment.CpuArgument) || args.Contains(AppEnvironment.MemoryArgument))
        {
            Handler?.Invoke();
            return false;
        }
        if (args.Contains(AppEnvironment.UninstallArgument))
        {
            Uninstall?.Invoke();
            return false;
        }
        if (NativeMessagingHost.IsBrowserLaunch(args))
        {
            NativeHost?.Invoke();
            return false;
        }
        return true;
    }
}
