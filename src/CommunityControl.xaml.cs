/*
 * Hosts a community tab whose user lists and profile panel are built on demand. The view follows
 * whichever view model is its DataContext and reacts only to IsUsersOnlineVisible: true creates
 * three list views and brings this tab forward, while false empties every host. Picking a user in
 * a list fetches that profile on a worker thread and shows it in ProfileHost. Failures are logged
 * and reported to the user as a connection-problem notification.
 */
using Jaldenex.WPF.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Newtonsoft.Json;

public partial class CommunityView : ViewModelGrid
{
    public CommunityView() : base()
    {
        InitializeComponent();
        // Subscribing through DataContextChanged moves the property handler to each newly assigned
        // view model.
        DataContextChanged += OnDataContextChanged;
    }
    public void RefreshContent()
    {
        // The cast yields null when ContentHost holds another kind of child or none, so the call
        // is then skipped.
        var page = this.ContentHost.Child as AuthorizationPage;

        if (page != null)
            page.RegisterPasswordSetter();
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unhooking the previous view model keeps a replaced one from still driving this view.
        if (e.OldValue is INotifyPropertyChanged old)
            old.PropertyChanged -= OnViewModelPropertyChanged;
        if (e.NewValue is INotifyPropertyChanged model)
            model.PropertyChanged += OnViewModelPropertyChanged;
    }

    /// <summary>
    /// The market's users-online button toggles the panel (UsersOnlineViewModel); opening it shows
    /// this tab with the lists loaded afresh, closing it drops them.
    /// </summary>
    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != "IsUsersOnlineVisible")
            return;
        // DataContext must be a UsersOnlineViewModel here; the cast throws for any other type.
        if (!((UsersOnlineViewModel)DataContext).IsUsersOnlineVisible)
        {
            // Clearing ProfileHost as well means a reopened panel starts without a stale profile.
            UsersOnlineHost.Child = ReputationTopHost.Child = DonatedTopHost.Child = ProfileHost.Child = null;
            return;
        }
        UsersOnlineHost.Child = new UsersOnlineView { DataContext = new UserListViewModel() };
        // The other two lists pass the API call that fetches their users.
        ReputationTopHost.Child = new UsersOnlineView { DataContext = new UserListViewModel(api => api.GetReputationTopUsers()) };
        DonatedTopHost.Child = new UsersOnlineView { DataContext = new UserListViewModel(api => api.GetDonatedTopUsers()) };
        var workspace = MainWorkspace.Instance;
        // First throws unless some workspace tab holds this view as its Page.
        workspace.SelectedTab = workspace.Tabs.IndexOf(workspace.Tabs.First(t => t.Page == this));
    }

    /// <summary>A user chosen in one of the lists: that user's profile is loaded and shown.</summary>
    private async void OnUserSelected(object sender, SelectionChangedEventArgs e)
    {
        // A deselection adds no items, and anything but a UserViewModel is ignored.
        if (e.AddedItems.Count == 0 || !(e.AddedItems[0] is UserViewModel user))
            return;
        var userId = user.Model.ID;
        try
        {
            // Task.Run keeps the request and JSON parsing off the UI thread, and the await resumes
            // on it, so ProfileHost is set there. A null result clears the panel.
            var profile = await Task.Run(() => JsonConvert.DeserializeObject<UserProfile>(AppBootstrap.ApiClient.GetUserProfile(userId)));
            ProfileHost.Child = profile == null ? null : new UserProfileControl { DataContext = new UserProfileViewModel(profile) };
        }
        catch (Exception ex)
        {
            // The handler is async void, so this catch keeps a failed request from reaching the
            // dispatcher.
            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
            AppBootstrap.Messenger.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), NotificationType.Error, 3, null, false);
        }
    }
}
