using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Processing.Engine.Commands.Voice.Text.Service;
using Xunit;

/// <summary>
/// The data files of the browser bridge.
/// </summary>
public class BrowserDataFilesTests
{
    private static async Task<T> Within<T>(Task<T> task)
    {
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
        return await task;
    }

    [Fact]
    public async Task DataCacheFetchesMissingDataFilesOnceAndWritesTheBrowserManifests()
    {
        string root = Path.Combine(Path.GetTempPath(), "ixrelio-datacache-" + Guid.NewGuid().ToString("N"));
        string served = Path.Combine(root, "server", "resources");
        string local = Path.Combine(root, "Resources");
        Directory.CreateDirectory(served);
        File.WriteAllText(Path.Combine(served, DataCache.WordVariationsFileName), "[[\"open\",\"launch\"]]");
        File.WriteAllText(Path.Combine(served, DataCache.LanguagesFileName), "[{\"Code\":\"en\"}]");
        AppEnvironment.BrowserFolder = Path.Combine(root, "Browser");
        Directory.CreateDirectory(AppEnvironment.BrowserFolder);

        var (server, url) = TestServer.Start(Path.Combine(root, "server"));
        try
        {
            var store = new KeyValueStore();
            store.Initialize(local, new ServerApi(url, url));
            var versions = new List<VersionedName>();

            new DataCache().Initialize(store, versions, new NotificationLog());
            string chromeManifest = Path.Combine(AppEnvironment.BrowserFolder, "ChromeManifest.json");
            await Within(Task.Run(async () =>
            {
                while (!store.FileExists(DataCache.LanguagesFileName) || !store.FileExists(DataCache.WordVariationsFileName) || !File.Exists(chromeManifest))
                    await Task.Delay(50);
                return true;
            }));

            Assert.Equal("[[\"open\",\"launch\"]]", File.ReadAllText(store.GetFilePath(DataCache.WordVariationsFileName)));
            Assert.Contains(DataCache.NativeHostName, File.ReadAllText(chromeManifest));
            Assert.Contains(versions, v => v.Name == DataCache.WordVariationsFileName && v.Version == 13);

            // A later start with the same versions keeps the local copy.
            File.WriteAllText(Path.Combine(served, DataCache.WordVariationsFileName), "[]");
            var cache = new DataCache();
            cache.Initialize(store, versions, new NotificationLog());
            await cache.InstallAsync();
            Assert.Equal("[[\"open\",\"launch\"]]", File.ReadAllText(store.GetFilePath(DataCache.WordVariationsFileName)));
        }
        finally
        {
            await server.StopAsync();
            Directory.Delete(root, true);
        }
    }
}
