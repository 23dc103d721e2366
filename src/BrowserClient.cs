/*
 * Sends commands to a browser extension over a named pipe and turns the replies into return values
 * or app actions. Configure must run before any other member, because Send and the message handler
 * use the logger, transport and speech queue it stores. Each request goes through Send, which
 * reconnects through EnsureConnected, posts the action and blocks until OnBrowserMessage completes
 * the shared pendingResponse. Messages that carry an Action are pushed by the browser itself and
 * go to speech or to the transport instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using Ixrelio.Common.Enums;
using static Jaldenex.StringExtensions;

#region Type BrowserClient  ---------------------------
class BrowserClient
{
    public void Configure(BrowserTransport transport, SpeechQueue speechQueue, Logger logger)
    {
        this.transport = transport;
        this.speechQueue = speechQueue;
        this.logger = logger;
    }

    /// <summary>
    /// Opens the pipe to the service of the browser whose window is active, or of the last chosen
    /// browser (Chrome at first) when none is.
    /// </summary>
    public void Connect() { EnsureConnected(); }


    /// <summary>
    /// These three have no cache and use Send's default 5000 ms timeout, so each returns null when
    /// no reply comes in time.
    /// </summary>
    public string SelectedText => Send(new BrowserAction() { Action = "GetSelectedText" });
    public string CurrentSelectedIndex => Send(new BrowserAction() { Action = "GetCurrentSelectedIndex" });
    public string CurrentSelectorText => Send(new BrowserAction() { Action = "GetCurrentSelectorText" });

    /// <summary>
    /// Holds the same keys as browserTypesByName, and IsSupportedBrowser checks the active
    /// browser's process name against them.
    /// </summary>
    private readonly HashSet<string> supportedBrowsers = new HashSet<string> { "chrome", "browser", "opera", "vivaldi", "firefox" };

    public string CurrentSelector
    {
        get
        {
            // Caches the selector for one second from the time it was fetched.
            if ((DateTime.Now - selectorCheckedAt).TotalSeconds > 1)
            {
                cachedSelector = Send(new BrowserAction() { Action = "GetCurrentSelector" }, 500);
                selectorCheckedAt = DateTime.Now;
            }
            return cachedSelector;
        }
    }
    string cachedSelector;
    DateTime selectorCheckedAt;


    public string CurrentUrl
    {
        get
        {
            // Same one-second cache as CurrentSelector.
            if ((DateTime.Now - urlCheckedAt).TotalSeconds > 1)
            {
                cachedUrl = Send(new BrowserAction() { Action = "GetCurrentUrl" }, 500);
                urlCheckedAt = DateTime.Now;
            }
            return cachedUrl;
        }
    }
    string cachedUrl;
    DateTime urlCheckedAt;

    public bool OpenUrl(string url)
    {
        // A url for which IsVoid is true counts as handled and sends nothing.
        if (url.IsVoid()) return true;

        // Urls starting with "#" are sent even when the active browser is not in
        // supportedBrowsers.
        if (url.StartsWith("#"))
        {
            Send(new BrowserAction() { Action = "SharpUrl", Url = url });
            return true;
        }

        if (!IsSupportedBrowser) return false;

        Send(new BrowserAction() { Action = "OpenUrl", Url = url });
        return true;
    }
    public bool IsSupportedBrowser => supportedBrowsers.Contains(ActiveProcessInfo.activeBrowserName);


    public void OpenPopup(string url, string selector)
    {
        Send(new BrowserAction() { Action = "OpenPopup", Url = url, Selector = selector }, 500);
    }

    public void Focus(string selector)
    {
        Send(new BrowserAction() { Action = "Focus", Selector = selector }, 500);
    }

    public void Click(string selector)
    {
        Send(new BrowserAction() { Action = "Click", Selector = selector }, 500);
    }

    public string FindElementInView(string selector, int timeout)
    {
        return Send(new BrowserAction() { Action = "FindElementInView", Selector = selector }, timeout);
    }

    public string OpenElementInView(string selector)
    {
        return Send(new BrowserAction() { Action = "OpenElementInView", Selector = selector });
    }

    public void Navigate(string selector, WebPageNavigateAction action, string index)
    {
        Send(new BrowserAction { Action = "Navigate", Selector = selector, NavigateAction = action.ToString(), Index = index }, 500);
    }


    public void NavClick(string selector)
    {
        Send(new BrowserAction { Action = "NavClick", Selector = selector }, 500);
    }


    public string GetText(string selector)
    {
        return Send(new BrowserAction { Action = "GetText", Selector = selector }, 500);
    }

    public string GetTextByUrl(string method, string url, string selector)
    {
        return Send(new BrowserAction { Action = "GetTextByURL", Method = method, Url = url, Selector = selector });
    }

    public void RunScript(string script)
    {
        Send(new BrowserAction() { Action = "Script", Script = script }, 500);
    }

    /// <summary>
    /// Blocks the caller for up to timeout milliseconds and returns the reply's Response, or null
    /// on timeout or on any exception, including a null pipe left by a failed EnsureConnected.
    /// </summary>
    private string Send(BrowserAction action, int timeout = 5000)
    {
        try
        {
            EnsureConnected();

            logger.Log("To Browser>" + action, NotificationType.Request, LogLevel.Extended);

            // OnBrowserMessage completes this field, so only one request can wait at a time: a new
            // call replaces the source of the previous one.
            pendingResponse = new TaskCompletionSource<ActionResponse>();
            pipe.Send(action);
            Task.WaitAny(pendingResponse.Task, Task.Delay(timeout));

            // On timeout the pipe is disposed but stays in the field, and EnsureConnected replaces
            // it once it reports IsConnected as false.
            if (pendingResponse.Task.IsCompleted)
                return pendingResponse.Task.Result.Response;
            else
                pipe.Dispose();
        }
        catch (Exception ex) { logger.Log(ex, LogLevel.Extended); }

        return null;
    }

    /// <summary>
    /// Pipe names per browser type; the native messaging host looks up its pipe in this same table
    /// by its parent process name, so both sides open the same name.
    /// </summary>
    public static readonly Dictionary<WebBrowserType, string> browserServiceNames = new Dictionary<WebBrowserType, string>
    {
        { WebBrowserType.Chrome, "BrowserNativeMessagingChromeService" },
        { WebBrowserType.Yandex, "BrowserNativeMessagingYandexService" },
        { WebBrowserType.Opera, "BrowserNativeMessagingOperaService" },
        { WebBrowserType.Vivaldi, "BrowserNativeMessagingVivaldiService" },
        { WebBrowserType.Firefox, "BrowserNativeMessagingFireFoxService" },
    };
    /// <summary>
    /// Maps process names to browser types, with "browser" standing for Yandex; DetectBrowser tries
    /// the entries in the dictionary's enumeration order.
    /// </summary>
    public static readonly Dictionary<string, WebBrowserType> browserTypesByName = new Dictionary<string, WebBrowserType>
    {
        { "chrome", WebBrowserType.Chrome },
        { "browser", WebBrowserType.Yandex },
        { "opera", WebBrowserType.Opera },
        { "vivaldi", WebBrowserType.Vivaldi },
        { "firefox", WebBrowserType.Firefox },
    };

    private WebBrowserType currentBrowser = WebBrowserType.Chrome;
    /// <summary>
    /// Runs as the pipe's callback. A message with no Action is the reply to the pending Send; a
    /// message with an Action is pushed by the browser.
    /// </summary>
    private async void OnBrowserMessage(ActionResponse response)
    {
        try
        {
            if (response?.Action is null)
            {
                string text = response?.Response ?? "null";

                // This message shows the main window and leaves the pending request uncompleted.
                if (text == "LaunchIxrelio")
                {
                    AppEnvironment.RunOnUiThread(AppEnvironment.ShowMainWindow, DispatcherPriority.Normal);
                    return;
                }

                logger.Log("From Browser>" + (text.Length < 100 ? text : text.Remove(100)), NotificationType.Request, LogLevel.Extended);
                // Throws, and the exception is logged, when no request is pending or a second
                // reply arrives for the same request.
                pendingResponse.SetResult(response);
                return;
            }

            switch (response.Action)
            {
                case "Read":
                    logger.Log("From Browser> Read: " + response.Response, NotificationType.Request, LogLevel.Extended);
                    // Waits synchronously, so this callback stays busy until playback ends.
                    speechQueue.SynthesizeAndPlayAsync(response.Response).Wait();
                    return;

                default:
                    logger.Log($"From Browser> Read: {response.Action} {response.URL}", NotificationType.Request, LogLevel.Extended);
                    transport.InvokeOnDispatcher(response);
                    await Task.Delay(100);
                    break;
            }

            // Only the default case reaches this line; when the transport has no Editor, the
            // response is dispatched a second time after the 100 ms delay.
            if (transport.Editor is null) transport.InvokeOnDispatcher(response);
        }
        catch (Exception ex) { logger.Log(ex, LogLevel.Normal); }
    }
    BrowserTransport transport;
    SpeechQueue speechQueue;
    Logger logger;
    ArgumentPipe<ActionResponse> pipe;
    TaskCompletionSource<ActionResponse> pendingResponse;





    #region Browser Service Port  ......................................
    private WebBrowserType? DetectBrowser()
    { 
        foreach (KeyValuePair<string, WebBrowserType> entry in browserTypesByName)
        {
            if (ActiveProcessInfo.CheckIfTargetWindowIsActive(entry.Key))
                return entry.Value;
        }
        return null;
    }

    private void EnsureConnected()
    {
        try
        {
            var type = DetectBrowser();
            // A pipe that exists but reports not connected counts as lost; a null pipe does not
            // count as lost and is simply created below.
            bool isConnectionLost = !(pipe is null) && !pipe.IsConnected;
            // When no browser window is active, type is null and the current browser is kept.
            bool isBrowserChanged = type.HasValue && type.Value != currentBrowser;

            if (isBrowserChanged || isConnectionLost)
                Disconnect();

            if (isBrowserChanged)
                currentBrowser = type.Value;

            if (pipe is null)
            {
                // Example: switching from Chrome to Firefox disposes the Chrome pipe, sets
                // currentBrowser and opens BrowserNativeMessagingFireFoxService.
                string port = browserServiceNames[currentBrowser];
                pipe = new ArgumentPipe<ActionResponse>(port, OnBrowserMessage);

                logger.Log("Connected to browser", NotificationType.Request, LogLevel.Verbose);
            }
        }
        catch (Exception ex) { logger.Log(ex, LogLevel.Normal); }
    }

    public void Disconnect()
    {
        pipe?.Dispose();
        pipe = null;
    }
    #endregion
}
#endregion
