using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ixrelio.Common;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Jaldenex;
using Newtonsoft.Json;
using System.Threading.Tasks;

internal class UserListViewModel : ViewModelBase
{
    #region Services
    private readonly ServerApi _requestService;
    private readonly Logger _logger;
    #endregion

    #region Public properties
    private readonly ObservableCollection<UserViewModel> _users = new ObservableCollection<UserViewModel>();
    public ObservableCollection<UserViewModel> Users
    {
        get { return _users; }
    }

    private bool _isLoadingVisible;
    public bool IsLoadingVisible
    {
        get { return _isLoadingVisible; }
        set
        {
            _isLoadingVisible = value;
            RaisePropertyChanged("IsLoadingVisible");
        }
    }

    #endregion

    private readonly Func<ServerApi, string> _source;

    /// <summary>The users online.</summary>
    public UserListViewModel() : this(api => api.CheckOnline())
    {
    }

    /// <summary>
    /// Starts loading as soon as the view model is constructed; GetUsers is async void and returns
    /// at its first await. The source is the server's list (users online, or a top list).
    /// </summary>
    public UserListViewModel(Func<ServerApi, string> source)
    {
        _source = source;
        _requestService = AppBootstrap.ApiClient;
        _logger = AppBootstrap.Logger;
        GetUsers();
    }

    async void GetUsers()
    {
        try
        {
            IsLoadingVisible = true;
            // The old list is cleared first, so nothing stale remains if the fetch fails.
            Users.Clear();

            // The server call and the JSON parsing run on a pool thread. After the await, Users is
            // filled on the calling context.
            var users = await Task.Run(() => DownloadUsers());
            // Number is the user's place in the list, as the top lists show it.
            Users.AddRange(users.Select((u, i) => new UserViewModel(u) { Number = (i + 1).ToString() }));
        }
        catch (Exception e)
        {
            _logger.Log(e, LogLevel.Normal);
            // On failure this sends the same message as CloseCommand, after logging.
            Messenger.Send(new UnusedMarker());
        }

        // Runs after both success and failure, so the loading indicator always turns off.
        IsLoadingVisible = false;
    }

    System.Collections.Generic.List<User> DownloadUsers()
    {
        var users = _source(_requestService);

        return JsonConvert.DeserializeObject<System.Collections.Generic.List<User>>(users);
    }

    public ICommand CloseCommand
    {
        get { return GetCommand(() => { Messenger.Send(new UnusedMarker()); }, "CloseCommand"); }
    }
}
