using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Server;
using Xunit;

/// <summary>
/// Stand-alone windows and system jobs: the update check and the crash reporter, against
/// stubs/Server on a loopback port. UpdateManager.StartUpdate and CrashReporter's building of a
/// report read string resources and AppBootstrap (WPF), so the layer under them is driven: the
/// check UpdateManager makes (ServerApi.CheckForUpdates, whose empty answer makes it stop) and the
/// report it sends (CrashReporter.Send through ReportSender).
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
