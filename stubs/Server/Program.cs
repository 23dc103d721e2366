// Stand-in for the product's web service (its source is not among the project's sources):
// the HTTP side. Every path the program calls (ServerApi, DiagnosticCaptureHandler,
// UpdateManager, ImagesCache, the resource loader) is answered here in the shape its caller
// reads, with the program's own types from Ixrelio.Common written through Newtonsoft.Json.
// Listens on http://localhost:53875/ (the program's -localSite address) unless --urls or
// ASPNETCORE_URLS name another loopback address. Settings (command line --Name=value or
// environment): DataFolder (files served from disk, default packs, change log),
// UpdateVersion and UpdateFile (the update getUpdates offers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Ixrelio.Common.Model;
using Ixrelio.Common.Requests.PublishRequest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Ixrelio.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerHost.Build(args).Run();
        }
    }

    /// <summary>The settings the endpoints read, taken from configuration once at start.</summary>
    public sealed class ServerOptions
    {
        public string DataFolder;
        public string UpdateVersion;
        public string UpdateFile;
    }

    public static class ServerHost
    {
        public const string DefaultUrl = "http://localhost:53875/";

        /// <summary>
        /// Builds and starts the server on a loopback URL, for a test to use in-process; stop it
        /// with StopAsync. The state is reached through app.Services.GetRequiredService&lt;ServerState&gt;().
        /// </summary>
        public static WebApplication Start(string url, string dataFolder = null, IDictionary<string, string> settings = null)
        {
            var args = new List<string> { "--urls=" + url };
            if (dataFolder != null) args.Add("--DataFolder=" + dataFolder);
            if (settings != null)
                foreach (var pair in settings) args.Add("--" + pair.Key + "=" + pair.Value);
            var app = Build(args.ToArray(), inProcess: true);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static WebApplication Build(string[] args, bool inProcess = false)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(inProcess ? LogLevel.Warning : LogLevel.Information);

            var urls = builder.Configuration["urls"];
            if (string.IsNullOrWhiteSpace(urls))
                urls = DefaultUrl;
            foreach (var u in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                if (!IsLoopback(u))
                    throw new ArgumentException("The server stand-in listens on loopback addresses only, not on " + u);
            builder.WebHost.UseUrls(urls);

            var options = new ServerOptions
            {
                DataFolder = builder.Configuration["DataFolder"],
                UpdateVersion = builder.Configuration["UpdateVersion"],
                UpdateFile = builder.Configuration["UpdateFile"] ?? Path.Combine("updates", "IxrelioUpdate.zip")
            };
            if (string.IsNullOrWhiteSpace(options.DataFolder))
            {
                var beside = Path.Combine(Directory.GetCurrentDirectory(), "data");
                options.DataFolder = !inProcess && Directory.Exists(beside) ? beside : null;
            }
            else
                options.DataFolder = Path.GetFullPath(options.DataFolder);

            var state = new ServerState();
            SeedDefaultPacks(state, options.DataFolder);

            builder.Services.AddSingleton(options);
            builder.Services.AddSingleton(state);

            var app = builder.Build();
            Endpoints.Map(app, state, options);
            SpeechServices.Map(app);
            return app;
        }

        static bool IsLoopback(string url)
        {
            if (!Uri.TryCreate(url.Replace("://+", "://invalid").Replace("://*", "://invalid"), UriKind.Absolute, out var uri))
                return false;
            if (uri.IsLoopback) return true;
            return IPAddress.TryParse(uri.Host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip);
        }

        /// <summary>Default packs: DataFolder/DefaultPacks/&lt;culture&gt;.json, each a Pack[] in the program's JSON.</summary>
        static void SeedDefaultPacks(ServerState state, string dataFolder)
        {
            if (dataFolder == null) return;
            var folder = Path.Combine(dataFolder, "DefaultPacks");
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder, "*.json"))
            {
                var packs = JsonConvert.DeserializeObject<Pack[]>(File.ReadAllText(file));
                if (packs != null)
                    state.SeedDefaultPacks(packs, Path.GetFileNameWithoutExtension(file));
            }
        }
    }

    static class Endpoints
    {
        const string JsonType = "application/json; charset=utf-8";
        const string TextType = "text/plain; charset=utf-8";
        const int TopUsersCount = 10;

        static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), JsonType);
        static IResult Text(string value) => Results.Text(value ?? "", TextType);
        static IResult Unauthorized() => Results.Text("unknown user or session", TextType, null, StatusCodes.Status401Unauthorized);
        static IResult NotFound(string what) => Results.Text(what + " not found", TextType, null, StatusCodes.Status404NotFound);
        static IResult BadRequest(string what) => Results.Text(what, TextType, null, StatusCodes.Status400BadRequest);

        static string Q(HttpContext c, string name) => c.Request.Query[name].ToString();

        static int QInt(HttpContext c, string name, int fallback) => int.TryParse(Q(c, name), out var v) ? v : fallback;

        static Guid? QGuid(HttpContext c, string name) => Guid.TryParse(Q(c, name), out var v) ? v : (Guid?)null;

        public static void Map(WebApplication app, ServerState state, ServerOptions options)
        {
            ServerUser Auth(HttpContext c) => state.Authenticate(Q(c, "userID"), Q(c, "session"), Q(c, "culture"));

            // ---- sign-in and users ----
            // The password comes in the form body (ServerApi.Authorize posts it), the rest in the query.
            app.MapPost("/Authorize", async (HttpContext c) =>
            {
                if (!c.Request.HasFormContentType) return BadRequest("form expected");
                var form = await c.Request.ReadFormAsync();
                var outcome = state.Authorize(Q(c, "email"), form["password"], Q(c, "nickname"), Q(c, "culture"), out var user);
                return Authorization.Answer(outcome, user);
            });
            app.MapGet("/CheckEmail", (HttpContext c) => Text(state.IsEmailFree(Q(c, "email")) ? "true" : "false"));
            app.MapGet("/CheckName", (HttpContext c) => Text(state.IsNameFree(Q(c, "name")) ? "true" : "false"));
            app.MapGet("/UpdateProfile", (HttpContext c) =>
            {
                var user = Auth(c);
                if (user == null) return Unauthorized();
                state.UpdateProfile(user, Q(c, "socialURL"));
                return Text("true");
            });
            app.MapPost("/SendAvatars", async (HttpContext c) =>
            {
                if (!c.Request.HasFormContentType) return BadRequest("multipart form expected");
                var form = await c.Request.ReadFormAsync();
                var user = state.Authenticate(form["userID"], form["session"]);
                if (user == null) return Unauthorized();
                var avatar = await ReadFile(form.Files["avatar"]);
                var mini = await ReadFile(form.Files["miniavatar"]);
                if (avatar == null && mini == null) return BadRequest("no avatar sent");
                state.SetAvatars(user, avatar, mini);
                return Text("true");
            });
            app.MapGet("/UserProfile", (HttpContext c) =>
            {
                var id = QGuid(c, "userID");
                return Json(id.HasValue ? state.GetProfile(id.Value) : null);
            });
            app.MapGet("/Online", (HttpContext c) =>
            {
                Auth(c); // a signed-in caller is counted online by this request
                return Json(state.Online());
            });
            app.MapGet("/getReputationTopUsers", () => Json(state.TopByReputation(TopUsersCount)));
            app.MapGet("/getDonatedTopUsers", () => Json(state.TopByDonations(TopUsersCount)));

            // ---- market, packs, publications ----
            app.MapGet("/Market", (HttpContext c) =>
                Json(state.Market(Q(c, "culture"), QInt(c, "skip", 0), QInt(c, "take", 10), Auth(c)?.ID)));
            app.MapGet("/Publications", (HttpContext c) =>
                Json(state.Publications(Q(c, "culture"), null, QInt(c, "skip", 0), QInt(c, "take", 10), Auth(c)?.ID)));
            app.MapGet("/ProfilePublications", (HttpContext c) =>
            {
                var author = QGuid(c, "profileUserID");
                if (!author.HasValue) return BadRequest("profileUserID expected");
                var viewer = Auth(c)?.ID;
                return Json(state.Publications(null, author, QInt(c, "skip", 0), QInt(c, "take", 10), viewer));
            });
            // An unknown pack answers "null": the publisher compares against no server copy, the
            // market view reports a connection problem.
            app.MapGet("/Pack", (HttpContext c) =>
            {
                var id = QGuid(c, "packID");
                return Json(id.HasValue ? state.GetPack(id.Value) : null);
            });
            app.MapGet("/downloadpack", (HttpContext c) =>
            {
                var id = QGuid(c, "packID");
                Auth(c);
                return id.HasValue && state.CountDownload(id.Value) ? Text("true") : NotFound("pack");
            });
            app.MapPost("/publish", async (HttpContext c) =>
            {
                string body;
                using (var reader = new StreamReader(c.Request.Body))
                    body = await reader.ReadToEndAsync();
                PublishRequest request;
                try { request = JsonConvert.DeserializeObject<PublishRequest>(body); }
                catch (Exception e) { return BadRequest("unreadable publish request: " + e.Message); }
                if (request?.Pack == null) return BadRequest("publish request without a pack");
                var user = state.Authenticate(request.UserID.ToString(), request.Session);
                if (user == null) return Unauthorized();
                try { return Json(state.Publish(user, request.Pack)); }
                catch (ArgumentException e) { return BadRequest(e.Message); }
            });
            app.MapGet("/vote", (HttpContext c) =>
            {
                var user = Auth(c);
                if (user == null) return Unauthorized();
                var id = QGuid(c, "objectID");
                if (!id.HasValue || !int.TryParse(Q(c, "actionType"), out var action) || !int.TryParse(Q(c, "value"), out var value))
                    return BadRequest("actionType, value and objectID expected");
                var rated = state.Vote(user, action, id.Value, value);
                return rated == null ? NotFound("object") : Json(rated);
            });
            app.MapGet("/Data", (HttpContext c) => Json(state.DefaultPacks(Q(c, "culture"))));

            // ---- files from the data folder ----
            app.MapGet("/SoundsList", () =>
            {
                var folder = DataFiles.Resolve(options.DataFolder, "sounds");
                var names = folder != null && Directory.Exists(folder)
                    ? Directory.GetFiles(folder, "*.mp3").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray()
                    : new string[0];
                return Json(names);
            });
            app.MapGet("/sounds/{**file}", (string file) => DataFiles.Serve(options.DataFolder, "sounds/" + file));
            app.MapGet("/resources/{**file}", (string file) => DataFiles.Serve(options.DataFolder, "resources/" + file));
            app.MapGet("/Images/{**file}", (string file) => DataFiles.Serve(options.DataFolder, "Images/" + file));
            app.MapGet("/UsersData/Avatars/{size}/{file}", (string size, string file) =>
            {
                var onDisk = DataFiles.Serve(options.DataFolder, "UsersData/Avatars/" + size + "/" + file);
                if (onDisk != null && !(onDisk is NotFoundMarker)) return onDisk;
                var id = DataFiles.ParseImageId(file);
                var small = string.Equals(size, "Small", StringComparison.OrdinalIgnoreCase) || string.Equals(size, "Thumbnail", StringComparison.OrdinalIgnoreCase);
                var bytes = id.HasValue ? state.FindAvatar(id.Value, small) : null;
                return bytes == null ? NotFound("avatar") : Results.Bytes(bytes, "image/png");
            });

            // ---- saves, statistics, dumps ----
            app.MapPost("/UploadSave", async (HttpContext c) =>
            {
                if (!c.Request.HasFormContentType) return BadRequest("multipart form expected");
                var form = await c.Request.ReadFormAsync();
                var user = state.Authenticate(form["userID"], form["session"]);
                if (user == null) return Unauthorized();
                var content = await ReadFile(form.Files["save"]);
                if (content == null) return BadRequest("no save sent");
                return Text(state.AddSave(user, form["deviceName"], content).ID.ToString());
            });
            app.MapGet("/DownloadSave", (HttpContext c) =>
            {
                var user = Auth(c);
                if (user == null) return Unauthorized();
                var id = QGuid(c, "saveID");
                var save = id.HasValue ? state.FindSave(user, id.Value) : null;
                return save == null ? NotFound("save") : Results.Bytes(save.Content, "application/zip", "Save.zip");
            });
            app.MapPost("/SendStatistics", async (HttpContext c) =>
            {
                if (!c.Request.HasFormContentType) return BadRequest("form expected");
                var form = await c.Request.ReadFormAsync();
                var user = state.Authenticate(form["userID"], form["session"], form["culture"]);
                if (user == null) return Unauthorized();
                SessionStatistic statistic;
                try { statistic = JsonConvert.DeserializeObject<SessionStatistic>(form["statistics"]); }
                catch (Exception e) { return BadRequest("unreadable statistics: " + e.Message); }
                if (statistic == null) return BadRequest("no statistics sent");
                state.AddStatistic(user, statistic);
                return Text("true");
            });
            app.MapPost("/UploadDump", async (HttpContext c) =>
            {
                if (!c.Request.HasFormContentType) return BadRequest("multipart form expected");
                var form = await c.Request.ReadFormAsync();
                var content = await ReadFile(form.Files["dump"]);
                if (content == null) return BadRequest("no dump sent");
                state.AddDump(new ServerDump { Reason = form["reason"], DeviceName = form["deviceName"], Email = form["email"], Date = DateTime.UtcNow, Content = content });
                return Text("true");
            });

            // ---- web source: phrases typed on a page reach the device with that connect key ----
            app.MapGet("/WebSource", (HttpContext c) =>
            {
                var key = Q(c, "key");
                if (string.IsNullOrWhiteSpace(key)) return BadRequest("key expected");
                var phrase = Q(c, "phrase");
                if (!string.IsNullOrWhiteSpace(phrase))
                    state.AddWebSourcePhrase(key, phrase.Trim());
                var page = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Ixrelio</title></head><body>"
                    + "<form method=\"get\"><input type=\"hidden\" name=\"key\" value=\"" + WebUtility.HtmlEncode(key) + "\">"
                    + "<input name=\"phrase\" autofocus> <button type=\"submit\">OK</button></form></body></html>";
                return Results.Text(page, "text/html; charset=utf-8");
            });
            app.MapGet("/WebSourcePhrases", (HttpContext c) =>
            {
                var key = Q(c, "key");
                return string.IsNullOrWhiteSpace(key) ? BadRequest("key expected") : Json(state.TakeWebSourcePhrases(key));
            });

            // ---- change log and updates ----
            app.MapGet("/getchangelog", (HttpContext c) =>
                Results.Text(DataFiles.ChangeLogPage(options.DataFolder, Q(c, "culture"), QInt(c, "skip", 0), QInt(c, "take", 5)), JsonType));
            app.MapGet("/getUpdates", (HttpContext c) => Text(Updates.Offer(options, Q(c, "version"))));
            app.MapGet("/updates/{hash}", (string hash) =>
            {
                var file = Updates.File(options);
                return file != null && string.Equals(Updates.Hash(file), hash, StringComparison.OrdinalIgnoreCase)
                    ? Results.File(file, "application/zip", Path.GetFileName(file))
                    : NotFound("update");
            });
        }

        static async Task<byte[]> ReadFile(IFormFile file)
        {
            if (file == null) return null;
            using (var memory = new MemoryStream())
            {
                await file.CopyToAsync(memory);
                return memory.ToArray();
            }
        }
    }

    sealed class NotFoundMarker : IResult
    {
        public Task ExecuteAsync(HttpContext httpContext)
        {
            httpContext.Response.StatusCode = StatusCodes.Status404NotFound;
            return httpContext.Response.WriteAsync("file not found");
        }
    }

    static class DataFiles
    {
        /// <summary>
        /// The file or folder under the data folder that a relative path names, matching each
        /// part without regard to case (the program asks for both "Resources/" and "resources/");
        /// null when there is no data folder, the path leaves it, or nothing is there.
        /// </summary>
        public static string Resolve(string dataFolder, string relative)
        {
            if (dataFolder == null || !Directory.Exists(dataFolder)) return null;
            var current = dataFolder;
            foreach (var part in relative.Split('/', '\\'))
            {
                if (part.Length == 0) continue;
                if (part == "." || part == ".." || part.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
                var exact = Path.Combine(current, part);
                if (File.Exists(exact) || Directory.Exists(exact)) { current = exact; continue; }
                if (!Directory.Exists(current)) return null;
                var match = Directory.EnumerateFileSystemEntries(current).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (match == null) return null;
                current = match;
            }
            return current;
        }

        public static IResult Serve(string dataFolder, string relative)
        {
            var path = Resolve(dataFolder, relative);
            if (path == null || !File.Exists(path)) return new NotFoundMarker();
            return Results.File(path, ContentType(path));
        }

        static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".mp3": return "audio/mpeg";
                case ".zip": return "application/zip";
                case ".json": return JsonTypeName;
                case ".txt": return "text/plain; charset=utf-8";
                default: return "application/octet-stream";
            }
        }

        const string JsonTypeName = "application/json; charset=utf-8";

        /// <summary>The ID in an image file name: a GUID in any of its text forms, or 22 base64 characters.</summary>
        public static Guid? ParseImageId(string file)
        {
            var name = Path.GetFileNameWithoutExtension(file ?? "");
            if (Guid.TryParse(name, out var id)) return id;
            if (name.Length == 22)
            {
                var b64 = name.Replace('-', '+').Replace('_', '/') + "==";
                try { return new Guid(Convert.FromBase64String(b64)); }
                catch (FormatException) { }
            }
            return null;
        }

        /// <summary>
        /// One page of the change log kept in the data folder: changelog/&lt;culture&gt;.json, else
        /// changelog.json, each a JSON array of entries in the program's ChangeLog shape, newest
        /// first. The entries are passed on as they are stored.
        /// </summary>
        public static string ChangeLogPage(string dataFolder, string culture, int skip, int take)
        {
            string path = null;
            if (!string.IsNullOrWhiteSpace(culture))
                path = Resolve(dataFolder, "changelog/" + culture + ".json");
            if (path == null || !File.Exists(path))
                path = Resolve(dataFolder, "changelog.json");
            if (path == null || !File.Exists(path))
                return "[]";
            var entries = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(path));
            var page = new Newtonsoft.Json.Linq.JArray(entries.Skip(Math.Max(0, skip)).Take(Math.Max(0, take)));
            return page.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    static class Updates
    {
        /// <summary>The update archive (UpdateFile, relative to the data folder) when it exists.</summary>
        public static string File(ServerOptions options)
        {
            if (string.IsNullOrWhiteSpace(options.UpdateFile)) return null;
            var path = Path.IsPathRooted(options.UpdateFile) ? options.UpdateFile : DataFiles.Resolve(options.DataFolder, options.UpdateFile.Replace('\\', '/'));
            return path != null && System.IO.File.Exists(path) ? path : null;
        }

        public static string Hash(string path)
        {
            using (var stream = System.IO.File.OpenRead(path))
            using (var sha = SHA256.Create())
                return Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
        }

        /// <summary>
        /// The hash under which updates/&lt;hash&gt; serves the archive when the configured
        /// UpdateVersion is newer than the caller's version; empty otherwise (UpdateManager then
        /// stops).
        /// </summary>
        public static string Offer(ServerOptions options, string clientVersion)
        {
            if (!Version.TryParse(options.UpdateVersion ?? "", out var offered)) return "";
            if (!Version.TryParse(clientVersion ?? "", out var current)) return "";
            if (offered <= current) return "";
            var file = File(options);
            return file == null ? "" : Hash(file);
        }
    }
}
