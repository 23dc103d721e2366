/*
 * Holds the visibility of the online-users panel and the login state for binding. A ReservedMarker
 * message toggles the panel, an UnusedMarker message hides it, and each session load-state change
 * re-raises IsLoggedIn. CleanUp undoes the two messenger registrations and the event subscription
 * made in the constructor.
 */
using System;
using Ixrelio.Common.Model;
using Jaldenex;
using Newtonsoft.Json;

internal class UsersOnlineViewModel : ViewModelBase
{
    // Fields
	private readonly UserSession session;
	private bool isUsersOnlineVisible;
	private readonly BrowserTransport navigationService;
	
    // Constructors
	public UsersOnlineViewModel()
	{
		navigationService = AppBootstrap.BrowserTransport;
		(session = AppBootstrap.UserSession).LoadStateChanged += new EventHandler<AppLoadState>(OnLoadStateChanged);
		Jaldenex.Messenger.Register<ReservedMarker>(this, OnToggleUsersOnline, false);
		Jaldenex.Messenger.Register<UnusedMarker>(this, OnHideUsersOnline, false);
	}
	
    // Methods
	private void OnLoadStateChanged(object sender, AppLoadState e)
	{
		RaisePropertyChangedExplicit("IsLoggedIn");
	}

    public override void CleanUp()
	{
		Jaldenex.Messenger.Unregister<ReservedMarker>(this);
		Jaldenex.Messenger.Unregister<UnusedMarker>(this);
		// Removing a new delegate works because delegates to the same method on the same instance
		// compare equal.
		session.LoadStateChanged -= new EventHandler<AppLoadState>(OnLoadStateChanged);
		base.CleanUp();
	}
    
    // Properties
	public BrowserTransport NavigationService => navigationService;
	public bool IsLoggedIn => session.IsLoggedIn;

    public bool IsUsersOnlineVisible
	{
		get => isUsersOnlineVisible;
		set
		{
			isUsersOnlineVisible = value;
			RaisePropertyChanged("IsUsersOnlineVisible");
		}
	}

	private void OnToggleUsersOnline(ReservedMarker message)
	{
		// Goes through the setter so that each toggle raises a change notification.
		IsUsersOnlineVisible = !IsUsersOnlineVisible;
	}

	private void OnHideUsersOnline(UnusedMarker message)
	{
		IsUsersOnlineVisible = false;
	}
}
