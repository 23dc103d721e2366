using System.Collections.ObjectModel;
using System.Windows;
using Jaldenex;

/// <summary>
/// The main window's workspace: the tabs with their pages and view models, the side panels
/// (help, events, gifts, donation) and the first-run step shown over them.
/// </summary>
internal class WorkspaceViewModel : ViewModelBase
{
    private readonly DeviceViewState state;
    private readonly UserExperienceSettings user;
    private int selectedTab;
    private bool isGiftsPanelVisible;
    private bool isEventsPanelVisible;
    private bool isHelpPanelVisible;
    private bool isDonationPanelVisible;
    private FrameworkElement firstRunStep;

    public WorkspaceViewModel()
    {
        state = AppBootstrap.SettingsRoot.Device.State;
        user = AppBootstrap.SettingsRoot.User;
        // Set first: the pages built below reach the tabs through it.
        MainWorkspace.Instance = this;

        var community = new CommunityView { DataContext = new UsersOnlineViewModel() };
        community.ContentHost.Child = new AuthorizationPage { DataContext = new AuthorizationViewModel() };

        Tabs.Add(new WorkspaceTab("_Marketplace", new MarketControl { DataContext = new MarketplaceViewModel() }));
        // Tab 1 is the commands tab; PacksViewModel and PublisherViewModel rename it, so the tabs
        // exist before PacksViewModel, whose constructor reopens an editor left open.
        var commands = new CommandsPresenter();
        Tabs.Add(new WorkspaceTab("_Commands", commands));
        Tabs.Add(new WorkspaceTab("_Community", community));
        Tabs.Add(new WorkspaceTab("_Log", new LoggerControl { DataContext = new LogViewModel() }));
        Tabs.Add(new WorkspaceTab("_Settings", new SettingsControl { DataContext = new SettingsViewModel() }));
        commands.DataContext = new PacksViewModel();

        HelpPanel = new HelpPage { DataContext = new HelpViewModel() };
        EventsPanel = new EventsPanel { DataContext = new EventsViewModel() };
        GiftsPanel = new GiftsPanel { DataContext = new GiftListViewModel() };
        DonationPanel = new DonationPanel { DataContext = new DonationViewModel() };

        selectedTab = state.SelectedTab >= 0 && state.SelectedTab < Tabs.Count ? state.SelectedTab : 1;
        // A step marks itself done in the settings when it closes; the next one replaces it (a
        // replaced step takes its phrases with it), built on the UI thread (a voice close finishes
        // on a pool thread).
        user.PropertyChanged += (s, e) =>
        {
            if (!e.PropertyName.EndsWith("Completed"))
                return;
            AppEnvironment.RunOnUiThread(() =>
            {
                (FirstRunStep?.DataContext as FueStepViewModel)?.Dismiss();
                FirstRunStep = null;
                ShowFirstRunStep();
            });
        };
    }

    public ObservableCollection<WorkspaceTab> Tabs { get; } = new ObservableCollection<WorkspaceTab>();

    public FrameworkElement HelpPanel { get; }
    public FrameworkElement EventsPanel { get; }
    public FrameworkElement GiftsPanel { get; }
    public FrameworkElement DonationPanel { get; }

    /// <summary>The selected tab; kept in the device state so the program opens on it next time.</summary>
    public int SelectedTab
    {
        get { return selectedTab; }
        set
        {
            selectedTab = value;
            state.SelectedTab = value;
            RaisePropertyChanged(nameof(SelectedTab), nameof(CurrentPage));
            ShowFirstRunStep();
        }
    }

    public FrameworkElement CurrentPage => Tabs[selectedTab].Page;

    /// <summary>The first-run step shown over the workspace; null when every step is done.</summary>
    public FrameworkElement FirstRunStep
    {
        get { return firstRunStep; }
        private set
        {
            firstRunStep = value;
            RaisePropertyChanged(nameof(FirstRunStep));
        }
    }

    public bool IsGiftsPanelVisible
    {
        get { return isGiftsPanelVisible; }
        set { isGiftsPanelVisible = value; RaisePropertyChanged(nameof(IsGiftsPanelVisible)); }
    }

    public bool IsEventsPanelVisible
    {
        get { return isEventsPanelVisible; }
        set { isEventsPanelVisible = value; RaisePropertyChanged(nameof(IsEventsPanelVisible)); }
    }

    public bool IsHelpPanelVisible
    {
        get { return isHelpPanelVisible; }
        set { isHelpPanelVisible = value; RaisePropertyChanged(nameof(IsHelpPanelVisible)); }
    }

    public bool IsDonationPanelVisible
    {
        get { return isDonationPanelVisible; }
        set { isDonationPanelVisible = value; RaisePropertyChanged(nameof(IsDonationPanelVisible)); }
    }

    /// <summary>
    /// Runs once the splash is gone: shows the saved tab, the gifts waiting since the last run and
    /// the first unfinished first-run step.
    /// </summary>
    public void OnShown()
    {
        RaisePropertyChanged(nameof(SelectedTab), nameof(CurrentPage));
        IsGiftsPanelVisible = AppBootstrap.SettingsRoot.Device.Gifts.Count > 0;
        ShowFirstRunStep();
    }

    /// <summary>The user backed out of the publisher rules: they stay unaccepted and the publisher closes as its Hide does.</summary>
    public void FinishPublisherDiscriminationFUE()
    {
        ((PacksViewModel)Tabs[1].Page.DataContext).Publisher?.Hide();
    }

    /// <summary>
    /// Shows the first step not yet completed (hello, browser, then on the commands tab the
    /// commands and questions guides), unless a step is already shown.
    /// </summary>
    private void ShowFirstRunStep()
    {
        if (FirstRunStep != null)
            return;
        if (!user.IsInitialFUECompleted)
            FirstRunStep = new InitialFueView { DataContext = new HelloStepViewModel() };
        else if (!user.IsBrowserFueCompleted)
            FirstRunStep = new BrowserFueControl { DataContext = new BrowserFueViewModel() };
        else if (!user.IsCommandsFUECompleted && selectedTab == 1)
            FirstRunStep = new CommandsFueView { DataContext = new CommandsStepViewModel() };
        else if (!user.IsQAFUECompleted && selectedTab == 1)
            FirstRunStep = new QaFueView { DataContext = new QaStepViewModel() };
    }
}
