using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Ixrelio.Common.Enums;
using Jaldenex;

#region Type NativeMessagingHost  ---------------------------------------------
static class NativeMessagingHost
{ 
    private static NativeMessagingSession session;
    private static NamedPipeServer pipeServer;

    /// <summary>
    /// Entry point when a browser starts this process as its native messaging host; the parent
    /// process name selects which pipe to serve.
    /// </summary>
    public static void Run()
    {
        try
        {
            Process parent = ProcessHelper.OIA(Process.GetCurrentProcess().Handle);
            string name = parent?.ProcessName;
            // When started through cmd, the real browser is the grandparent process.
            if (name == "cmd")
                name = ProcessHelper.OIA(parent.Handle)?.ProcessName;

            // Unknown or missing parent names fall back to the Chrome pipe.
            WebBrowserType type = name != null && BrowserClient.browserTypesByName.ContainsKey(name)
                ? BrowserClient.browserTypesByName[name]
                : BrowserClient.browserTypesByName["chrome"];
            Run(BrowserClient.browserServiceNames[type]);
        }
        catch (Win32Exception) { MessageBox.Show("Cannot Connect To Browser (Win32 no access)"); }
        catch (InvalidOperationException) { }
        catch (UnauthorizedAccessException) { MessageBox.Show(ResourceExtensions.GetResource("Cannot Connect To Browser (Named Pipes No Access)")); }
        catch (Exception ex) { ReportError(ex); }

        // Runs after the session ends or fails, on every path.
        AppHost.WD();
    }

    private static void ReportError(Exception ex)
    {
        ErrorReporter.Sn("BrowserNativeMessagingRuntime", ex);
    }


    #region Connection to Ixrelio  ..........................................
    /// <summary>
    /// Blocks until the browser session's task completes.
    /// </summary>
    private static void Run(string serviceName)
    {
        session = new NativeMessagingSession(ForwardMessage);
        pipeServer = new NamedPipeServer(serviceName, HandleResponse);
        Bootstrap.uIA();
        session.axx().Wait();
    }

    private static async void ForwardMessage(string message)
    {
        try
        {
            // Starts the main app only when the flag is set; otherwise the message goes to the
            // pipe like any other.
            if (message == "{\"Response\":\"LaunchIxrelio\"}" && AppState.tiA.UiA)
            {
                Try.StartProcess(AppEnvironment.ExecutablePath);
                return;
            }
            await pipeServer.VHA(message);
        }
        catch { }
    }

    private static async void HandleResponse(string message)
    {
        try
        {
            // A message without a brace gets an error reply, but is still handed to the session.
            if (!message.Contains("{"))
                await pipeServer.VHA("Json parsing error");
            session.JF(message);
        }
        catch { }
    }
    #endregion

}
#endregion
