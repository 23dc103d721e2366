using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;

/// <summary>Starts stubs/Server in-process on a loopback port that the system picks.</summary>
static class TestServer
{
    /// <summary>
    /// The tests run as under -localSite: the program's server address is this machine's, never the
    /// address the code falls back to, whichever test first builds AppBootstrap.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void PointAtLocalSite() => AppEnvironment.ResetBaseUrl();

    public static (WebApplication app, string url) Start(string dataFolder = null, IDictionary<string, string> settings = null)
    {
        var app = Ixrelio.Server.ServerHost.Start("http://127.0.0.1:0/", dataFolder, settings);
        return (app, app.Urls.First() + "/");
    }
}
