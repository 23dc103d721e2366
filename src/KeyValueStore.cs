using System;
using System.IO;
using System.Threading.Tasks;
using Jaldenex;

/// <summary>
/// The local copies of the data files the server publishes under "resources/" (WordVariations.json,
/// Languages.json), kept by name in one folder (AppEnvironment.ResourcesFolder).
/// </summary>
internal class KeyValueStore
{
    private string folder;
    private ServerApi server;

    public void Initialize(string folder, ServerApi server)
    {
        this.folder = folder;
        this.server = server;
    }

    /// <summary>
    /// Where the local copy of the named file is kept.
    /// </summary>
    public string GetFilePath(string name)
    {
        return Path.Combine(folder, name);
    }

    public bool FileExists(string name)
    {
        return File.Exists(GetFilePath(name));
    }

    /// <summary>
    /// Downloads the named file from the server's resources and replaces the local copy. The file
    /// is written only after the whole download arrived, so a failed download keeps the old copy;
    /// download errors reach the caller.
    /// </summary>
    public async Task DownloadAsync(string name)
    {
        byte[] data;
        using (var client = new WebClientEx(10))
            data = await client.DownloadDataTaskAsync(new Uri(server.GetResourceUrl(name))).ConfigureAwait(false);

        Directory.CreateDirectory(folder);
        File.WriteAllBytes(GetFilePath(name), data);
    }
}
