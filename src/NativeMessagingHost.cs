using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Ixrelio.Common.Enums;
using Jaldenex;

#region Type NativeMessagingHost  ---------------------------------------------
static class NativeMessagingHost
{ 
    private static NativeMessagingSession session;
    private static NamedPipeServer pipeServer;

    /// <summary>
    /// True when a browser started this process as its native-messaging host (see the manifests
    /// DataCache writes): Chromium browsers pass the calling extension's origin
    /// ("chrome-extension://…/"), Firefox the manifest path and the extension id
    /// (DataCache.ClientGuid). The start then calls Run instead of opening the app.
    /// </summary>
    public static bool IsBrowserLaunch(string[] args)
    {
        return args.Any(a => a.StartsWith(DataCache.ChromeExtensionOriginPrefix, StringComparison.OrdinalIgnoreCase) || a == DataCache.ClientGuid);
    }

    /// <summary>
    /// Entry point when a browser starts this process as its native messaging host; the parent
    /// process name selects which pipe to serve.
    /// </summary>
    public static void Run()
    {
        try
        {
            Process parent = ProcessHelper.GetParentProcess(Process.GetCurrentProcess().Handle);
            string name = parent?.ProcessName;
            // When started through cmd, the real browser is the grandparent process.
            if (name == "cmd")
                name = ProcessHelper.GetParentProcess(parent.Handle)?.ProcessName;

            // Unknown or missing parent names fall back to the Chrome pipe.
            WebBrowserType type = name != null && BrowserClient.browserTypesByName.ContainsKey(name)
                ? BrowserClient.browserTypesByName[name]
                : BrowserClient.browserTypesByName["chrome"];
            Run(BrowserClient.browserServiceNames[type]);
        }
        catch (Win32Exception) { MessageBox.Show("Cannot Connect To Browser (Win32 no access)"); }
        catch (InvalidOperationException) { }
        catch (UnauthorizedAccessException) { MessageBox.Show("Cannot Connect To Browser (Named Pipes No Access)"); }
        catch (Exception ex) { ReportError(ex); }

        // Runs after the session ends or fails, on every path.
        AppHost.Exit();
    }

    private static void ReportError(Exception ex)
    {
        CrashReporter.Report("BrowserNativeMessagingRuntime", ex);
    }


    #region Connection to Ixrelio  ..........................................
    /// <summary>
    /// Blocks until the browser session's task completes.
    /// </summary>
    private static void Run(string serviceName)
    {
        session = new NativeMessagingSession(ForwardMessage);
        pipeServer = new NamedPipeServer(serviceName, HandleResponse);
        MemoryHelper.EmptyWorkingSetAsync();
        session.RunAsync().Wait();
    }

    private static async void ForwardMessage(string message)
    {
        try
        {
            // Starts the main app only when it is not running; otherwise the message goes to the
            // pipe like any other, and the app brings up its window.
            if (message == "{\"Response\":\"LaunchIxrelio\"}" && MemoryPipe.Main.HaveAccess)
            {
                Try.StartProcess(AppEnvironment.ExecutablePath);
                return;
            }
            await pipeServer.SendAsync(message);
        }
        catch { }
    }

    private static async void HandleResponse(string message)
    {
        try
        {
            // A message without a brace gets an error reply, but is still handed to the session.
            if (!message.Contains("{"))
                await pipeServer.SendAsync("Json parsing error");
            session.Send(message);
        }
        catch { }
    }
    #endregion

}
#endregion
