using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Requests;
using Newtonsoft.Json;

/// <summary>
/// The signed-in user of this device. Signs in through ServerApi.Authorize with the e-mail and
/// password remembered in the device settings (MainData), keeps the user and the number of users
/// online, and reports the sign-in state through LoadState / LoadStateChanged.
/// </summary>
internal class UserSession : ValueNotifier
{
    private INotifier notifier;
    private SettingsManager settings;
    private ServerApi server;
    private PackStore packStore;
    private User user;
    private string email;
    private int usersOnline;

    /// <summary>The signed-in user, or null while nobody is signed in.</summary>
    public User User => user;

    /// <summary>The e-mail the current user signed in with.</summary>
    public string Email => email;

    public bool IsLoggedIn => user != null;

    public int UsersOnline => usersOnline;

    /// <summary>Loading while a sign-in runs, Loaded once a user is signed in, Unloaded otherwise.</summary>
    public AppLoadState LoadState => Value;

    public event EventHandler<AppLoadState> LoadStateChanged
    {
        add { ValueChanged += value; }
        remove { ValueChanged -= value; }
    }

    /// <summary>The server the session signs in to; the crash reports go to the same server.</summary>
    public ServerApi Server => server;

    /// <summary>
    /// Keeps the services and, when an e-mail and password are remembered, signs in with them in
    /// the background. The pack store may not be initialized yet; it is used only after sign-in.
    /// </summary>
    public void Initialize(INotifier notifier, SettingsManager settings, ServerApi server, PackStore packStore)
    {
        this.notifier = notifier;
        this.settings = settings;
        this.server = server;
        this.packStore = packStore;

        var main = settings.Main;
        if (!string.IsNullOrEmpty(main?.LastProfileEmail) && !string.IsNullOrEmpty(main.LastProfilePassword))
            SignInAsync(main.LastProfileEmail, main.LastProfilePassword);
    }

    /// <summary>Signs in a known user.</summary>
    public Task<bool> SignInAsync(string email, string password)
    {
        return AuthorizeAsync(email, password, null);
    }

    /// <summary>Registers a new user; the server signs the new user in at once.</summary>
    public Task<bool> RegisterAsync(string email, string nickname, string password)
    {
        return AuthorizeAsync(email, password, nickname);
    }

    /// <summary>
    /// Runs Authorize on a pool thread. On success the session and the user are kept, the e-mail
    /// and password are remembered for the next start and the market is reloaded for this user;
    /// on failure the user is told why and nobody is signed in.
    /// </summary>
    private async Task<bool> AuthorizeAsync(string email, string password, string nickname)
    {
        if (LoadState == AppLoadState.Loading)
            return false;
        Value = AppLoadState.Loading;
        try
        {
            var signedIn = await Task.Run(() => Authorize(email, password, nickname));
            if (signedIn == null)
            {
                Value = AppLoadState.Unloaded;
                return false;
            }

            user = signedIn;
            this.email = email;
            settings.Main.LastProfileEmail = email;
            settings.Main.LastProfilePassword = password;
            Value = AppLoadState.Loaded;
            // The market answers carry this user's votes, so the list is loaded again.
            packStore?.RefreshAsync();
            return true;
        }
        catch
        {
            Value = AppLoadState.Unloaded;
            return false;
        }
    }

    private User Authorize(string email, string password, string nickname)
    {
        AuthorizationResponse response;
        try
        {
            response = server.Authorize(email, password, nickname);
        }
        catch (WebException e)
        {
            // The server refuses a wrong password or a taken name with an error status; anything
            // else is a connection problem.
            var refused = (e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden;
            notifier.Notify(ResourceExtensions.GetResource(refused ? "_AuthorizationFailed" : "_ConnectionProblems"), NotificationType.Error, 3, null, false);
            return null;
        }
        if (response == null || response.UserID == Guid.Empty)
        {
            notifier.Notify(ResourceExtensions.GetResource("_AuthorizationFailed"), NotificationType.Error, 3, null, false);
            return null;
        }

        server.ID = response.UserID;
        server.Session = response.Session;
        return LoadUser(response.UserID);
    }

    /// <summary>
    /// The signed-in user as the server lists it among the users online (the sign-in itself counts
    /// the user online); the profile stands in when the list cannot be read.
    /// </summary>
    private User LoadUser(Guid userId)
    {
        try
        {
            var online = JsonConvert.DeserializeObject<List<User>>(server.CheckOnline()) ?? new List<User>();
            usersOnline = online.Count;
            var self = online.FirstOrDefault(u => u.ID == userId);
            if (self != null)
                return self;
        }
        catch
        {
        }
        try
        {
            var profile = JsonConvert.DeserializeObject<UserProfile>(server.GetUserProfile(userId));
            if (profile != null)
                return new User { ID = userId, Name = profile.Name, Reputation = profile.Reputation, Donated = profile.Donated };
        }
        catch
        {
        }
        return new User { ID = userId };
    }
}
