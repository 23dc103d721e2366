/*
 * Finds, downloads and installs program updates, either when a dialog calls StartAsync or from a
 * background loop every 30 minutes, and records upgrades through VerifyInstalledVersion.
 * Initialize must run first, since these paths use the settings, server, notifier and logger it
 * stores. StartUpdate asks the server for a package name and downloads it to a fixed file. The
 * completion handler then applies the package directly or restarts the program so that a later
 * StartUpdate applies it. UpdateEnded is the one place that releases a waiting dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using Ixrelio.Common.Enums;
using Jaldenex;

// ReSharper disable once CheckNamespace
class UpdateManager
{
    /// <summary>
    /// Cleared only by PerformUpdate, which ends the background loop once its current wait is over.
    /// </summary>
    private bool working = true;

    public bool IsUpdating
    {
        get;
        private set;
    }

    /// <summary>
    /// Set by StartAsync and cleared by UpdateEnded; while it is null, messages and progress are
    /// dropped.
    /// </summary>
    private UpdateDialogViewModel viewmodel;
    private TaskCompletionSource<int> completion;

    private ServerApi server;
    private INotifier notifier;
    private Logger logger;
    private string updatePath;
    private WebClient webClient;
    private MainData settings;
    /// <summary>
    /// True for checks started by the loop and false for those started by a dialog. PerformUpdate
    /// reads it to choose between a notification and an immediate restart.
    /// </summary>
    private bool backgroundCheck;

    public void Initialize(MainData data, ServerApi serverApi, INotifier notifier, Logger logger)
    {
        settings = data;
        server = serverApi;
        this.notifier = notifier;
        this.logger = logger;
        // The same file is both the download target and the package looked for after a restart.
        updatePath = Path.Combine(AppEnvironment.DataFolder, "IxrelioUpdate.zip");

        // для обновления в любое время (поиск обновлений каждые 30 минут)
        UpdateLoop();
    }

    private async void UpdateLoop()
    {
        while (working)
        {
            await Task.Delay(TimeSpan.FromMinutes(30));
            backgroundCheck = true;
            await StartUpdate();
        }
    }

    /// <summary>
    /// The returned task finishes when UpdateEnded resolves the completion source, not when
    /// StartUpdate returns, since the check runs detached.
    /// </summary>
    public Task StartAsync(UpdateDialogViewModel viewModel)
    {
        try
        {
            viewmodel = viewModel;
            completion = new TaskCompletionSource<int>();
            backgroundCheck = false;
            TaskExtensions.FireAndForget(StartUpdate());

            return completion.Task;
        }
        catch (Exception ex)
        {
            logger.Log(ex, LogLevel.Normal);
            UpdateEnded();

            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// attempt counts retries after web errors: tries 0 to 3 run, so there are at most four, five
    /// seconds apart.
    /// </summary>
    private async Task StartUpdate(int attempt = default(int))
    {
        try
        {
            // обновляемся через установщик
            if (AppEnvironment.IsPackaged)
            {
                UpdateEnded();
                return;
            }

            // запускаем обновляемую версию
            if (AppEnvironment.IsAdministrator && AppEnvironment.IsRestarted && File.Exists(updatePath) && new FileInfo(updatePath).Length > 52100L)
            {
                ShowMessage(ResourceExtensions.GetResource("_Update_Performing"));
                PerformUpdate();
                return;
            }

            Task<string> task = Task.Run<string>(server.CheckForUpdates);
            // Waiting at most one second first means a fast server reply never shows the checking
            // message.
            await Task.WhenAny(task, Task.Delay(1000));

            if (!task.IsCompleted)
            {
                ShowMessage(ResourceExtensions.GetResource("_Update_Checking"));
            }

            // Awaiting the task rethrows any failure of the server call into the catch blocks
            // below.
            string hash = await task;

            IsUpdating = true;

            // An empty or whitespace reply means there is nothing to fetch, so the dialog is
            // released.
            if (string.IsNullOrWhiteSpace(hash))
            {
                UpdateEnded();
                return;
            }

            ShowMessage(ResourceExtensions.GetResource("_Update_Downloading"));
            webClient = new WebClientEx(60);
            webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClientDownloadFileCompleted;

            // The address is the site URL followed by updates/ and the returned name.
            // DownloadFileAsync returns at once, and the work continues in the completion handler.
            Uri address = new Uri(server.SiteUrl + "updates/" + hash);
            webClient.DownloadFileAsync(address, updatePath);
        }
        catch (WebException)
        {
            // The dialog is released on the first web error, so any later retries run without it.
            UpdateEnded();

            if (attempt >= 3)
            {
                return;
            }

            await Task.Delay(TimeSpan.FromSeconds(5));
            await StartUpdate(attempt + 1);
        }
        catch
        {
            UpdateEnded();
        }
    }

    private void ShowMessage(string message, double value = 0)
    {
        // With no dialog there is nowhere to show text, and any errors from the view model setters
        // are swallowed.
        if (viewmodel == null)
        {
            return;
        }

        try
        {
            viewmodel.UpdateText = message;
            viewmodel.UpdateValue = value;
        }
        catch
        {
        }
    }

    private void UpdateEnded()
    {
        // completion is never reset to null, so after the first StartAsync this runs on every end.
        // TrySetResult does nothing on a task that has already finished.
        if (completion != null)
        {
            completion.TrySetResult(0);

            ShowMessage("", 0);
            viewmodel = null;
        }
    }

    /// <summary>
    /// WebClient also raises this event for failed or cancelled downloads. The handler ignores the
    /// event data and relies on the file size check below.
    /// </summary>
    private void WebClientDownloadFileCompleted(object sender, EventArgs e)
    {
        try
        {
            if (webClient != null)
            {
                webClient.DownloadProgressChanged -= WebClientDownloadProgressChanged;
                webClient.DownloadFileCompleted -= WebClientDownloadFileCompleted;
            }

            // A missing file, or one under 52100 bytes, is treated as having no usable package.
            if (!File.Exists(updatePath) || new FileInfo(updatePath).Length < 52100L)
            {
                UpdateEnded();
                return;
            }

            ShowMessage(ResourceExtensions.GetResource("_Update_Performing"));
            AppHost.DeleteUpdateFiles();

            // An elevated instance applies the update at once, as does a user outside the
            // administrators group running from outside Program Files. An unelevated member of
            // that group, or any install under Program Files, falls through to a restart.
            if (AppEnvironment.IsAdministrator || !AppEnvironment.IsInAdminGroup && !AppEnvironment.IsInProgramFiles)
            {
                PerformUpdate();
                return;
            }

            // An instance that is already restarted does not ask to restart again.
            if (AppEnvironment.IsRestarted)
            {
                return;
            }

            // Both callbacks show a message, wait five seconds and start a fresh check; their
            // message keys name a cancelled restart and a failed one.
            AppHost.RestartAsync("-restarted", async () =>
            {
                ShowMessage(ResourceExtensions.GetResource("_Update_CancelledByUser"));
                await Task.Delay(5000);

                await StartUpdate();
            }, async () =>
            {
                ShowMessage(ResourceExtensions.GetResource("_Update_FailRestart"));
                await Task.Delay(5000);

                await StartUpdate();
            });
        }
        catch
        {
            UpdateEnded();
        }
    }

    private void PerformUpdate()
    {
        logger.Log("Performing update", default(NotificationType), LogLevel.Normal);

        // Clearing working stops further background checks whatever the outcome of applying the
        // update.
        working = false;
        if (SetupManager.ApplyUpdate())
        {
            // After a dialog-started check the program restarts at once. After a background check
            // it only offers a restart button, and only when the main window is in normal state
            // and focused or active.
            if (backgroundCheck)
            {
                if (AppEnvironment.MainWindow.WindowState == WindowState.Normal &&
                    (AppEnvironment.MainWindow.IsFocused || AppEnvironment.MainWindow.IsActive))
                {
                    notifier.Notify(ResourceExtensions.GetResource("_Update_IxrelioUpdated"), NotificationType.InformationNotification, 10,
                        new[] { new ActionNotificationButton(ResourceExtensions.GetResource("_Update_LaunchNewVersion"), SetupManager.RestartApplication), }, false);
                    return;
                }
            }
            else
            {
                SetupManager.RestartApplication();
                return;
            }
        }
        else
        {
            // On failure, the notification's button opens the download page instead, and the
            // dialog is released.
            notifier.Notify(ResourceExtensions.GetResource("_Update_UpdateFailed"), NotificationType.InformationNotification, 10,
                new[] { new ActionNotificationButton(ResourceExtensions.GetResource("_Update_DownloadLatestVersion"), OpenLatestVersion), }, false);
            UpdateEnded();
        }
    }

    private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        try
        {
            if (viewmodel == null)
            {
                return;
            }

            double progress = ((double) e.BytesReceived / e.TotalBytesToReceive) * 100;
            viewmodel.UpdateValue = progress;
        }
        catch
        {
            // ignored
        }
    }

    public void VerifyInstalledVersion()
    {
        try
        {
            // No stored version means a first run: the current version is recorded and the
            // AddVkGift entry is added, with no upgrade message.
            if (string.IsNullOrWhiteSpace(settings.Version))
            {
                settings.Version = AppEnvironment.Version;

                AddVkGift();
                return;
            }

            Version previousVersion;
            Version currentVersion;
            // When both versions parse, they are compared as numbers, so 1.9 to 1.10 counts as an
            // upgrade. If either fails to parse, an ordinal string comparison decides, and it
            // would rank "1.9" above "1.10".
            bool isOlder = Version.TryParse(settings.Version, out previousVersion) && Version.TryParse(AppEnvironment.Version, out currentVersion)
                ? previousVersion < currentVersion
                : string.CompareOrdinal(settings.Version, AppEnvironment.Version) < 0;

            if (isOlder)
            {
                string giftMessage = ResourceExtensions.GetResource("_IxrelioDownloadSuccessfullyCompletedFromVersion") +
                                     $" {settings.Version} {ResourceExtensions.GetResource("_ToVersion")} {AppEnvironment.Version}";
                AddLastVersionGift(giftMessage);
                logger.Log(giftMessage, default(NotificationType), LogLevel.Normal);

                settings.Version = AppEnvironment.Version;
            }
        }
        catch (Exception exception)
        {
            logger.Log(exception, LogLevel.Normal);
        }
    }

    /// <summary>Called from a pool thread; the gift list is bound to the gifts panel, so it changes on the UI thread.</summary>
    private static void AddLastVersionGift(string message)
    {
        AppEnvironment.RunOnUiThread(() =>
        {
            // Earlier change-log entries are removed first, so the list holds only the latest one.
            AppBootstrap.SettingsRoot.Device.Gifts.RemoveRange(AppBootstrap.SettingsRoot.Device.Gifts.Where(m => m.Action == ActionKind.OpenChangeLog).ToArray());
            AppBootstrap.SettingsRoot.Device.Gifts.Add(new CommandResult(message, ActionKind.OpenChangeLog, null));
        });
    }

    public static void AddVkGift()
    {
        AppEnvironment.RunOnUiThread(() =>
        {
            AppBootstrap.SettingsRoot.Device.Gifts.RemoveRange(AppBootstrap.SettingsRoot.Device.Gifts.Where(m => m.Action == ActionKind.OpenExternalUrl).ToArray());
            AppBootstrap.SettingsRoot.Device.Gifts.Add(new CommandResult(ResourceExtensions.GetResource("_Gift_GoToVK"), ActionKind.OpenExternalUrl, new[] { "https://vk.com/examplegroup", string.Empty }));
        });
    }

    /// <summary>
    /// Used by the update-failed notification's button to open the program's web page.
    /// </summary>
    private static void OpenLatestVersion()
    {
        Jaldenex.Try.StartProcess("https://assistant.example");
    }
}
