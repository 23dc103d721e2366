using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;

/// <summary>Starts stubs/Server in-process on a loopback port that the system picks.</summary>
static class TestServer
{
    public static (WebApplication app, string url) Start(string dataFolder = null, IDictionary<string, string> settings = null)
    {
        var app = Ixrelio.Server.ServerHost.Start("http://127.0.0.1:0/", dataFolder, settings);
        return (app, app.Urls.First() + "/");
    }
}
