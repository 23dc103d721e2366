using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Server;
using Xunit;

/// <summary>
/// Stand-alone windows and system jobs: the update check and the crash reporter, against
/// stubs/Server on a loopback port, and the worker queue. Applying an update and CrashReporter's
/// building of a report read AppBootstrap (WPF), so the layer under them is driven: the check
/// UpdateManager makes (ServerApi.CheckForUpdates, whose empty answer makes it stop), an update the
/// user starts whose download is too small to apply, and the report it sends (CrashReporter.Send
/// through ReportSender).
/// </summary>
public class SystemJobsTests
{
    [Fact]
    public async Task UpdateCheckFindsTheOfferedUpdate()
    {
        var data = Directory.CreateTempSubdirectory("ixrelio-updates").FullName;
        Directory.CreateDirectory(Path.Combine(data, "updates"));
        var archive = new byte[4096];
        new Random(1).NextBytes(archive);
        File.WriteAllBytes(Path.Combine(data, "updates", "IxrelioUpdate.zip"), archive);
        var (app, url) = TestServer.Start(data, new Dictionary<string, string> { ["UpdateVersion"] = "2.0.0.0" });
        try
        {
            AppEnvironment.Version = "1.5.0.0";
            var hash = new ServerApi(url, url).CheckForUpdates();

            // UpdateManager then downloads SiteUrl + "updates/" + hash.
            using (var web = new Jaldenex.WebClientEx(60))
                Assert.Equal(archive, web.DownloadData(url + "updates/" + hash));

            // An update the user starts ends, and so frees its dialog, when the download is too
            // small to be the program.
            AppEnvironment.DataFolder ??= data;
            var manager = new UpdateManager();
            manager.Initialize(new MainData(), new ServerApi(url, url), null, new NotificationLog());
            var started = manager.StartAsync(new UpdateDialogViewModel());
            Assert.Same(started, await Task.WhenAny(started, Task.Delay(10000)));
        }
        finally
        {
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task CrashReporterSavesAndSendsItsReport()
    {
        var (app, url) = TestServer.Start();
        try
        {
            var session = new UserSession();
            session.Initialize(null, new SettingsManager(), new ServerApi(url, url), null);
            var sender = new ReportSender();
            sender.Initialize(session, new NotificationLog());
            var folder = Directory.CreateTempSubdirectory("ixrelio-crash").FullName;
            CrashReporter.Initialize(sender, folder, 10);

            CrashReporter.Send("FATAL System.InvalidOperationException: test crash");

            Assert.Contains("test crash", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));
        }
        finally
        {
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task WorkerQueueAnswersCallersOnManyThreadsAndEndsPendingOnesOnDispose()
    {
        var gate = new ManualResetEventSlim();
        var busy = new ManualResetEventSlim();
        var worker = new WorkerQueue<int, int>("WorkerQueueTest", n =>
        {
            if (n < 0) { busy.Set(); gate.Wait(); }
            return n;
        });

        var callers = Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Run(() => Enumerable.Range(1, 2000).Count(i => worker.Run(i) == i))));
        Assert.Same(callers, await Task.WhenAny(callers, Task.Delay(30000)));
        Assert.All(callers.Result, count => Assert.Equal(2000, count));

        // One request is running and one waits in the queue when the queue is disposed.
        var running = Task.Run(() => worker.Run(-1));
        busy.Wait();
        int pendingResult = -2;
        var pending = new Thread(() => pendingResult = worker.Run(5));
        pending.Start();
        SpinWait.SpinUntil(() => (pending.ThreadState & ThreadState.WaitSleepJoin) != 0);
        worker.Dispose();
        gate.Set();

        Assert.True(pending.Join(5000));
        Assert.Equal(0, pendingResult);
        Assert.Equal(-1, await running);
    }

    [Fact]
    public void CleanupRemovesOutdatedImagesFromTheCategoryFolders()
    {
        AppEnvironment.ImagesFolder = Directory.CreateTempSubdirectory("ixrelio-images").FullName;
        string old = new ImageKey(ImageCategory.User, ImageSize.Small, Guid.NewGuid()).BuildFilePath(AppEnvironment.ImagesFolder);
        string fresh = new ImageKey(ImageCategory.User, ImageSize.Small, Guid.NewGuid()).BuildFilePath(AppEnvironment.ImagesFolder);
        Directory.CreateDirectory(Path.GetDirectoryName(old));
        File.WriteAllText(old, "");
        File.WriteAllText(fresh, "");
        File.SetLastWriteTime(old, DateTime.Now.AddDays(-6));

        Bootstrap.RunCleanup();

        Assert.False(File.Exists(old));
        Assert.True(File.Exists(fresh));
    }
}
