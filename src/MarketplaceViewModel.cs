/*
 * Backs the marketplace tab, listing downloadable packs with a text filter and, for a logged-in
 * user, their publications. Services come from AppBootstrap; packs and publications are mirrored
 * into view model collections, and a default collection view filters the packs by SearchString.
 * The constructor subscribes to settings, store and transport events, and CleanUp must remove the
 * same handlers before disposing the collections. Loading more data pages the pack store first and
 * turns to publications only when no pack refresh happens.
 */
using Ixrelio.Common.Model;
using Jaldenex;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

class MarketplaceViewModel : ViewModelBase
{
    #region Fields

    readonly PublicationLoader publicationLoader_;
    readonly PackStore packStore_;
    readonly SettingsManager settings_;
    readonly UserSession userSession_;
    readonly LocalizationManager localization_;
    readonly BrowserTransport transport_;
    #endregion

    #region constructor

    readonly Jaldenex.ModelToViewModelCollection<MarketPack, MarketPackViewModel> packs_;
    readonly Jaldenex.ModelToViewModelCollection<Ixrelio.Common.Model.Publication, PublicationViewModel> publications_;
    readonly ICollectionView packsView_;
    string searchString;
    bool isPublicationsLoading_;
    readonly ICommand loadMoreDataCommand_;

    public MarketplaceViewModel()
    {
        packStore_ = AppBootstrap.PackStore;
        publicationLoader_ = AppBootstrap.PublicationLoader;
        settings_ = AppBootstrap.SettingsRoot;
        userSession_ = AppBootstrap.UserSession;
        localization_ = AppBootstrap.Localization;
        loadMoreDataCommand_ = new RelayCommand(LoadMoreData);
        // Each pack in the store is wrapped in a MarketPackViewModel as the collection mirrors the
        // store.
        packs_ = new Jaldenex.ModelToViewModelCollection<MarketPack, MarketPackViewModel>(packStore_.Packs, a => new MarketPackViewModel(a));
        // The default view is shared by bindings to Packs, so setting its filter filters the packs
        // wherever the collection is bound.
        packsView_ = CollectionViewSource.GetDefaultView(Packs);
        packsView_.Filter = FilterPacks;

        publications_ = new Jaldenex.ModelToViewModelCollection<Ixrelio.Common.Model.Publication, PublicationViewModel>(publicationLoader_.Publications, a => new PublicationViewModel(a));
        settings_.Data.Packs.CollectionChanged += Packs_CollectionChanged;
        packStore_.PacksChanged += PackStore_PacksChanged;
        // A user's publications asked for (PublicationLoader lists them) are shown on this tab.
        transport_ = AppBootstrap.BrowserTransport;
        transport_.PublicationsChanged += Transport_PublicationsChanged;
    }

    void Transport_PublicationsChanged(object sender, PublicationsChangedEventArgs e)
    {
        // Any publications change switches the main workspace to its first tab.
        MainWorkspace.Instance.SelectedTab = 0;
    }

    bool FilterPacks(object item)
    {
        var pack = (MarketPackViewModel)item;
        // Searches shorter than two characters show every pack: "a" matches all, while "ab" keeps
        // names containing "ab" in any case.
        return string.IsNullOrWhiteSpace(searchString) || searchString.Length < 2 || pack.Model.Name.ToLower().Contains(searchString.ToLower());
    }

    void PackStore_PacksChanged(object sender, EventArgs e)
    {
        // These properties read live from the store, session and localization, so they are
        // refreshed whenever the packs change.
        RaisePropertyChanged("Culture", "IsUserLoggedIn", "UsersOnline");
    }
    #endregion

    #region dtor

    public override void CleanUp()
    {
        // Each handler attached in the constructor is detached here; the collections are disposed
        // only after the sources stop raising events.
        settings_.Data.Packs.CollectionChanged -= Packs_CollectionChanged;
        packStore_.PacksChanged -= PackStore_PacksChanged;
        transport_.PublicationsChanged -= Transport_PublicationsChanged;
        Packs.Dispose();
        Publications.Dispose();
        base.CleanUp();
    }

    void Packs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // A change in the saved pack list makes every market pack re-evaluate whether its download
        // button shows.
        foreach (var pack in Packs)
            pack.RaisePropertyChangedExplicit("IsDownloadVisible");
    }
    #endregion

    #region Properties
    public Jaldenex.ModelToViewModelCollection<MarketPack, MarketPackViewModel> Packs
    {
        get { return packs_; }
    }

    public Jaldenex.ModelToViewModelCollection<Ixrelio.Common.Model.Publication, PublicationViewModel> Publications
    {
        get { return publications_; }
    }

    public ICollectionView PacksView
    {
        get { return packsView_; }
    }

    public int UsersOnline
    {
        get { return userSession_.UsersOnline; }
    }

    public bool IsUserLoggedIn
    {
        get { return userSession_.IsLoggedIn; }
    }

    public ObservableCollection<CodeName> Cultures
    {
        get { return localization_.AvailableLanguages; }
    }

    public CodeName Culture
    {
        // Null when no available language has the store's current filter as its code.
        get { return Cultures.FirstOrDefault(a => a.Code.Equals(packStore_.CurrentFilter)); }
        set
        {
            // A null value or the current code changes nothing, so no refresh is started.
            if (value == null || packStore_.CurrentFilter == value.Code)
                return;

            packStore_.CurrentFilter = value.Code;
            // Publications are cleared before the pack refresh is started, without waiting for
            // that refresh.
            publicationLoader_.Clear();
            packStore_.RefreshAsync();
            RaisePropertyChanged();
        }
    }

    public string SearchString
    {
        get { return searchString; }
        set
        {
            if (searchString == value)
                return;

            searchString = value;
            RaisePropertyChanged();
            // Reruns FilterPacks over every pack with the new text.
            packsView_.Refresh();
        }
    }

    public bool IsPublicationsLoading
    {
        get { return isPublicationsLoading_; }
        set
        {
            isPublicationsLoading_ = value;
            RaisePropertyChanged("IsPublicationsLoading");
        }
    }
    #endregion

    public ICommand ShowUsersOnlineCommand
    {
        get
        {
            return GetCommand(
                () =>
                {
                    // The command only sends a ReservedMarker message and leaves its handling to
                    // the messenger's listeners.
                    Messenger.Send(new ReservedMarker());
                }, "ShowUsersOnlineCommand");
        }
    }

    public ICommand LoadMoreDataCommand
    {
        get { return loadMoreDataCommand_; }
    }

    async void LoadMoreData()
    {
        IsPublicationsLoading = true;

        // Packs are tried first; when the store is exhausted or the refresh reports false, the
        // publications get their turn.
        var refreshed = !packStore_.IsExhausted && await packStore_.TryRefreshAsync();
        if (!refreshed && IsUserLoggedIn)
        {
            // The first publication load refreshes an empty list; later loads append the next
            // batch.
            if (Publications.Count == 0)
                await publicationLoader_.RefreshAsync();
            else
                await publicationLoader_.AppendAsync();
        }

        IsPublicationsLoading = false;
    }
}
