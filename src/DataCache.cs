/*
 * Keeps two downloadable data files current and registers the application as a native messaging
 * host for Chrome and Firefox. Initialize stores the key-value store, the shared list of cached
 * file versions and the logger, then runs InstallAsync on a background task. InstallAsync checks
 * both data files and downloads each one whose cached version entry is missing or differs from the
 * bundled number, or whose file is absent. It then starts host registration without awaiting it.
 * Registration writes a JSON host manifest for each browser and points a per-user registry key at
 * it, through the Registry API or, when packaged, through a REG ADD process.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using System.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Jaldenex;
using Microsoft.Win32;

internal class DataCache
{
    public const string WordVariationsFileName = "WordVariations.json";
    public const string LanguagesFileName = "Languages.json";
    /// <summary>
    /// Written as the name in both manifests and used as the last segment of each host registry
    /// key.
    /// </summary>
    public const string NativeHostName = "com.ixrelio.browser.nativemessaging.chrome";
    public const string ChromeNativeHostsRegistryPath = @"Software\Google\Chrome\NativeMessagingHosts\";
    public const string FirefoxNativeHostsRegistryPath = @"Software\Mozilla\NativeMessagingHosts\";
    /// <summary>
    /// Relative to the local application data folder; used only when packaged, to build the
    /// manifest path written to the registry from just the manifest's file name.
    /// </summary>
    public const string PackageLocalCachePath = @"Packages\27756EldenexMikolaitis.Ixrelio_gbxznqn7d31ar\LocalCache\Local\Ixrelio\Browser";
    public const string ManifestFileName = "Manifest.json";


    public const string ExtensionIdPrimary = "fbmaofepcpjddkllngodajjeeoekiech";
    public const string ExtensionIdSecondary = "kkfnfemdemphdadfolkmoimpeibeiadc";
    public const string ExtensionIdTertiary = "kkmmalfgpgecchiodeohmlpocgjmolog";
    /// <summary>
    /// The only entry in the Firefox manifest's allowed_extensions.
    /// </summary>
    public const string ClientGuid = "{d6fc5642-b9b3-4ba2-b5cd-70116a22f0fa}";

    public const string ChromeExtensionOriginPrefix = "chrome-extension://";


    private Logger _log;
    /// <summary>
    /// Cached name/version entries handed in by Initialize; IsManifestUpToDate adds to and edits
    /// this same list object, so the caller's list changes too.
    /// </summary>
    private List<VersionedName> _filesToCopy;

    /// <summary>
    /// Versions bundled with this build. A data file is downloaded again whenever its cached entry
    /// has a different number, e.g. a cached WordVariations.json entry at 12 against 13 here.
    /// IsManifestUpToDate looks names up here with First, so a name missing from this list throws,
    /// is logged and counts as not current.
    /// </summary>
    readonly List<VersionedName> Json_FilesToCopy = new List<VersionedName>
    {
        new VersionedName(LanguagesFileName, 1),
        new VersionedName(WordVariationsFileName, 13),
        new VersionedName("ChromeManifest.json", 5),
        new VersionedName("FireFoxManifest.json", 5)
    };
    private KeyValueStore _store;

    /// <summary>Ends once both data files are fetched or found current (or their fetch failed).</summary>
    public Task Installed { get; private set; }

    #region FolderCopy
    /// <summary>
    /// Must run before InstallAsync, because the ensure steps and IsManifestUpToDate read all three
    /// fields. Starts InstallAsync in the background, so every start refreshes the data files and
    /// registers the browser hosts; a failure is only logged.
    /// </summary>
    public void Initialize(KeyValueStore store, List<VersionedName> filesToCopy, Logger log)
    {
        _store = store;
        _log = log;
        _filesToCopy = filesToCopy;

        Installed = Task.Run(InstallAsync);
        // Only a faulted task reaches the logger; t.Exception is the AggregateException wrapping
        // what InstallAsync threw.
        Installed.ContinueWith(t => _log.Log(t.Exception, LogLevel.Normal), TaskContinuationOptions.OnlyOnFaulted);
    }

    public async Task InstallAsync()
    {
        // Each check runs IsManifestUpToDate synchronously before its first await, so the two
        // edits of _filesToCopy do not overlap; only the downloads can run at the same time.
        await Task.WhenAll(EnsureWordVariationsAsync(), EnsureLanguagesAsync());

        // RegisterNativeHosts is async void and not awaited, so InstallAsync, and with it
        // Installed, can complete before the manifests and registry keys are written. If a
        // download threw, WhenAll faults first and registration is skipped on this start.
        RegisterNativeHosts();
    }

    private async Task EnsureWordVariationsAsync()
    {
        var wordVariationsFile = _store.GetFilePath(WordVariationsFileName);

        // IsManifestUpToDate runs first and may add or bump the cache entry as a side effect;
        // FileExists is consulted only when the file is already current.
        bool wordVariationsFileIsCurrent = IsManifestUpToDate(wordVariationsFile) && _store.FileExists(WordVariationsFileName);

        if (wordVariationsFileIsCurrent)
            return;

        await _store.DownloadAsync(WordVariationsFileName);
    }


    private async Task EnsureLanguagesAsync()
    {
        //Language file
        var languagesFile = _store.GetFilePath(LanguagesFileName);
        bool languagesFileIsCurrent = IsManifestUpToDate(languagesFile) && _store.FileExists(LanguagesFileName);

        if (languagesFileIsCurrent)
            return;

        await _store.DownloadAsync(LanguagesFileName);
    }

    private async void RegisterNativeHosts()
    {
        // Both browsers are handled at the same time; each writes its manifest before registering,
        // so the registry value points at a freshly written file.
        await Task.WhenAll(RegisterChromeHostAsync(), RegisterFirefoxHostAsync());
    }

    private async Task RegisterChromeHostAsync()
    {
        // The enum's ToString gives its name, so the file is BrowserFolder\ChromeManifest.json.
        string currentFilePath = Path.Combine(AppEnvironment.BrowserFolder, WebBrowserType.Chrome.ToString() + ManifestFileName);
        await WriteChromeManifestAsync(currentFilePath);
        await RegisterHostAsync(NativeHostName, ChromeNativeHostsRegistryPath, currentFilePath);
    }

    private async Task RegisterFirefoxHostAsync()
    {
        // Gives BrowserFolder\FireFoxManifest.json, matching the entry name in Json_FilesToCopy.
        string currentFilePath = Path.Combine(AppEnvironment.BrowserFolder, WebBrowserType.FireFox.ToString() + ManifestFileName);
        await WriteFirefoxManifestAsync(currentFilePath);
        await RegisterHostAsync(NativeHostName, FirefoxNativeHostsRegistryPath, currentFilePath);

    }
    #endregion

    private Task WriteFirefoxManifestAsync(string path)
    {
        return Task.Run(() =>
        {
            try
            {
                // The anonymous type's property names become the JSON keys as written; path is the
                // running executable and stdio is the native messaging transport.
                var fireFoxId = new
                {
                    name = NativeHostName,
                    description = "Ixrelio",
                    path = AppEnvironment.ExecutablePath,
                    type = "stdio",
                    allowed_extensions = new[]
                    {
                        ClientGuid,
                    }
                };

                string outPut = JsonConvert.SerializeObject(fireFoxId);
                File.WriteAllText(path, outPut);
            }
            catch (Exception e)
            {
                // A write failure is only logged; the caller still registers the path.
                _log.Log(e, LogLevel.Normal);
            }
        });
    }

    private Task WriteChromeManifestAsync(string path)
    {
        return Task.Run(() =>
        {
            try
            {
                var chromeId = new
                {
                    name = NativeHostName,
                    description = "Ixrelio",
                    path = AppEnvironment.ExecutablePath,
                    type = "stdio",
                    allowed_origins = new[]
                    {
                        ChromeExtensionOriginPrefix + ExtensionIdSecondary + "/",
                        ChromeExtensionOriginPrefix + ExtensionIdTertiary + "/",
                        ChromeExtensionOriginPrefix + ExtensionIdPrimary + "/"
                    }
                };

                string outPut = JsonConvert.SerializeObject(chromeId);
                File.WriteAllText(path, outPut);
            }
            catch (Exception e)
            {
                _log.Log(e, LogLevel.Normal);
            }
        });
    }

    /// <summary>
    /// The registry path ends in a backslash; the host key is registryPath + hostName.
    /// </summary>
    private Task RegisterHostAsync(string hostName, string registryPath, string manifestPath)
    {
        return Task.Run(() =>
        {
            try
            {
                string host = registryPath + hostName;
                // When packaged, the registry gets LocalApplicationData\PackageLocalCachePath\
                // followed by the manifest's file name, e.g. ...\Browser\ChromeManifest.json,
                // instead of the BrowserFolder path.
                if (AppEnvironment.IsPackaged)
                    manifestPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        PackageLocalCachePath, Path.GetFileName(manifestPath));

                // An empty value name targets the key's default value, which holds the manifest
                // path.
                SetRegistryValue(host, "", manifestPath);
            }
            catch (Exception e)
            {
                _log.Log(e, LogLevel.Normal);
            }
        });
    }


    /// <summary>
    /// Writes a string value under HKEY_CURRENT_USER, doing nothing when the stored value already
    /// equals the new data.
    /// </summary>
    public static void SetRegistryValue(string subKey, string keyName, string keyValueData)
    {
        using var key = Registry.CurrentUser.OpenSubKey(subKey, true);
        // GetValue returns an object and Equals compares it with the string by value, so an
        // unchanged path is not rewritten; a missing key or value falls through to the write.
        if (key != null && Equals(key.GetValue(keyName), keyValueData))
            return;

        if (AppEnvironment.IsPackaged)
        {
            // /ve targets the default value when keyName is blank; otherwise /v names the value in
            // quotes.
            string addition = string.IsNullOrWhiteSpace(keyName) ? "/ve" : "/v \"" + EscapeArgument(keyName) + "\"";

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "REG",
                Arguments = "ADD \"HKCU\\" + EscapeArgument(subKey) + "\" " + addition + " /t REG_SZ /d \"" + EscapeArgument(keyValueData) + "\" /f",
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            // The process is started and its handle disposed without waiting, so the write can
            // finish after this method returns and its exit code is not read.
            Process.Start(startInfo)?.Dispose();

            return;
        }

        // Outside a package the key opened above is reused, or the subkey is created when it did
        // not exist.
        using var created = key ?? Registry.CurrentUser.CreateSubKey(subKey);
        created?.SetValue(keyName, keyValueData);

    }

    private static string EscapeArgument(string value)
    {
        // Null becomes empty and each double quote gets a backslash, so the text a"b becomes a\"b.
        return (value ?? string.Empty).Replace("\"", "\\\"");
    }

    /// <summary>
    /// Returns true only when the file exists on disk, _filesToCopy has an entry with its name, and
    /// that entry's version equals the bundled one. Before returning false, every branch updates
    /// _filesToCopy to match Json_FilesToCopy by adding the bundled entry or copying its version.
    /// After a successful download, the next call can therefore return true.
    /// </summary>
    public bool IsManifestUpToDate(string filePath)
    {
        try
        {
            string fileName = Path.GetFileName(filePath);
            VersionedName cacheFile = _filesToCopy.FirstOrDefault(w => w.Name == fileName);
            VersionedName myFile = Json_FilesToCopy.First(w => w.Name == fileName);

            if (!File.Exists(filePath))
            {
                if (cacheFile == null)
                    _filesToCopy.Add(myFile);                    
                else if (cacheFile.Version != myFile.Version)
                    cacheFile.Version = myFile.Version;
                
                return false;
            }
            
            if (cacheFile == null)
            {
                _filesToCopy.Add(myFile);
                return false;
            }
            
            // E.g. cached 12 against bundled 13: the entry becomes 13 and false makes the caller
            // download.
            if (cacheFile.Version != myFile.Version)
            {
                cacheFile.Version = myFile.Version;
                return false;
            }

            return true;
            
        }

        catch (Exception e)
        {
            _log.Log(e, LogLevel.Normal);
            return false;
        }
    }
}
