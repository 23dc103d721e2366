/*
 * View model for one market pack listing. It exposes the thumbnail, download and version text, and
 * commands to download or open the pack. The pack contents are fetched through LoadPackAsync,
 * which caches one task in packTask. Download and OpenPackAsync both await that shared task and
 * then read LoadedPack. A successful download copies the fetched collections into a new Pack in
 * settings and reports the download to the server. Opening sets this instance as the browser
 * transport's selected pack, and ClearSelection resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using static Jaldenex.IEnumerableExtensions;
using static Jaldenex.ObservableCollectionExtensions;

/// <summary>
/// With opt-in serialization, only members marked for JSON are written, and none of the members
/// declared here carry such a mark.
/// </summary>
[JsonObject( MemberSerialization.OptIn )]
internal class MarketPackViewModel : RatingViewModelBase<MarketPack>
{
    public BitmapImage Image
    {
        get => image;
        set
        {
            image = value;
            RaisePropertyChanged( "Image" );
        }
    }

    public bool IsDownloadVisible
    {
        get
        {
            try
            {
                // The button is visible only while no download is running and settings hold no
                // pack with this ID. Any exception while reading settings hides it.
                return !isDownloading && settings.Data.Packs.Count(
                           b => b.ID == Model.ID ) == 0;
            }
            catch
            {
                return false;
            }
        }
    }

    public string DownloadsString =>
        Model.Downloads + " " + ResourceExtensions.GetResource( "_Downloads" );

    public string VersionString =>
        Model.Version + " " + ResourceExtensions.GetResource( "_Version" );

    /// <summary>
    /// The command is created on first access and reused afterwards.
    /// </summary>
    public ICommand DownloadCommand => downloadCommand ??
                                       ( downloadCommand = new Jaldenex.RelayCommand(
                                             RequestDownload ) );

    private async void Download()
    {
        // The flag is set before the first await, so IsDownloadVisible turns false at once and the
        // button cannot start a second download while the fetch runs.
        isDownloading = true;
        RaisePropertyChanged(
            "IsDownloadVisible",
            "DownloadsString" );

        // The notification is shown for 30 seconds at first. The finally block later replaces its
        // text, type and duration.
        var notification = notifier.Notify(
            $"`{Model.Name}` {ResourceExtensions.GetResource( "_DownloadStarted" )}",
            NotificationType.Normal,
            30,
            null,
            false );

        try
        {
            await LoadPackAsync();
            // LoadedPack is null when LoadPack caught an error, and then no pack is added to
            // settings.
            if ( packTask.IsCompleted && LoadedPack != null )
            {
                var pack = new Pack
                {
                    ID = Model.ID,
                    Name = Model.Name,
                    Version = Model.Version,
                    Culture = Model.Culture,
                    IsEnabled = true
                };

                // The fetched collections are copied into a fresh Pack that starts enabled, rather
                // than the fetched object itself being stored.
                pack.Categories.AddRange(
                    LoadedPack.Categories );
                pack.Answers.AddRange(
                    LoadedPack.Answers );
                pack.Questions.AddRange(
                    LoadedPack.Questions );
                pack.Rules.AddRange(
                    LoadedPack.Rules );
                pack.Variables.AddRange(
                    LoadedPack.Variables );

                settings.Data.Packs.Add( pack );

                // The count is raised locally, and DownloadsString is refreshed by the
                // notification in the finally block.
                Model.Downloads++;

                // Registration runs on a pool thread, and RegisterDownload swallows its own
                // errors, so this await does not throw from the server call.
                await Task.Factory.StartNew(
                    RegisterDownload );
            }
        }
        finally
        {
            notification.Text = $"`{Model.Name}` {ResourceExtensions.GetResource( "_DownloadCompleted" )}";
            notification.Type = NotificationType.Success;
            notification.DisplaySeconds = 3;
            isDownloading = false;

            RaisePropertyChanged(
                "IsDownloadVisible",
                "DownloadsString" );
        }
    }

    private void RequestDownload()
    {
        // A name containing "18+" asks for confirmation first. The Yes button calls Download and
        // the No button has no action.
        if ( Model.Name.Contains( "18+" ) )
        {
            notifier.Notify(
                ResourceExtensions.GetResource( "_AgeRestriction" ),
                NotificationType.Success,
                10,
                new NotificationAction[]
                {
                    new ActionNotificationButton(
                        ResourceExtensions.GetResource( "_Yes" ),
                        Download ),
                    new ActionNotificationButton(
                        ResourceExtensions.GetResource( "_No" ),
                        null )
                },
                false );

            return;
        }

        Download();
    }

    private void RegisterDownload()
    {
        try
        {
            serverApi.DownloadPack( Model.ID );
        }
        catch
        {
        }
    }

    public async void LoadImageAsync()
    {
        Image = await imageLoader.GetImageAsync(
            new ImageKey(
                ImageCategory.Pack,
                ImageSize.Thumbnail,
                Model.ID ) );
    }

    public Task<Pack> LoadPackAsync()
    {
        // A pending or successful task is shared by all callers. A new fetch starts only when none
        // exists or a finished one yielded null. For example, a first load that fails gives Result
        // null, and the next call runs LoadPack again.
        if ( packTask == null ||
             ( packTask.IsCompleted &&
               packTask.Result == null ) )

            packTask = Task.Run(
                () => LoadPack() );

        return packTask;
    }

    /// <summary>
    /// This runs on a pool thread. The commands in each category are sorted by Order, then the
    /// categories themselves are reordered by Order into a new observable collection. Any failure,
    /// whether network, deserialization or a null collection, is reported through the messenger and
    /// yields null.
    /// </summary>
    private Pack LoadPack()
    {
        try
        {
            var packJson = serverApi.GetPack(
                Model.ID );

            var pack = JsonConvert.DeserializeObject<Pack>(
                packJson );

            foreach (var category in pack.Categories)
            {
                category.Commands.Sort(
                    b => b.Order );
            }

            pack.Categories = pack.Categories.
                OrderBy( b => b.Order ).
                ToObservableCollection();

            return pack;
        }
        catch
        {
            AppBootstrap.Messenger.Notify(
                ResourceExtensions.GetResource( "_ConnectionProblems" ),
                NotificationType.Error,
                3,
                null,
                false );

            return null;
        }
    }

    /// <summary>
    /// Reading Result waits if the task has not finished. The value is null when no load has been
    /// started.
    /// </summary>
    public Pack LoadedPack => packTask?.
        Result;

    public UserViewModel User => user;
        
    public bool IsUserLoggedIn => userSession.IsLoggedIn;

    public ICommand ClickCommand => clickCommand;

    /// <summary>
    /// The awaited task is remembered so that only the call whose task is still the latest acts.
    /// Calls sharing the same pending task all pass the check.
    /// </summary>
    public async void OpenPackAsync()
    {
        var loadTask = LoadPackAsync();
        lastLoadTask = loadTask;
        await lastLoadTask;

        if (lastLoadTask == loadTask)
        {
            if ( LoadedPack == null )
            {
                var message = ResourceExtensions.GetResource( "_ConnectionProblems" );
                notifier.Notify(
                    message,
                    NotificationType.Error,
                    3,
                    null,
                    false );
                logger.Log(
                    message,
                    NotificationType.Error,
                    LogLevel.Normal );

                return;
            }

            // A pack with more than 1000 items is refused, so 1000 opens but 1001 does not.
            if ( LoadedPack.ItemsCount > 1000 )
            {
                var message = ResourceExtensions.GetResource( "_DataIsToBig" );
                notifier.Notify(
                    message,
                    NotificationType.Normal,
                    3,
                    null,
                    false );

                logger.Log(
                    message,
                    NotificationType.Success,
                    LogLevel.Normal );

                return;
            }

            // Selecting this instance in the browser transport opens it, and CloseCommand clears
            // it again through ClearSelection.
            browserTransport.SelectedMarketPack = this;
        }
    }

    public ICommand CloseCommand => closeCommand;

    public void ClearSelection()
    {
        browserTransport.SelectedMarketPack = null;
    }

    /// <summary>
    /// All services are taken from AppBootstrap. The thumbnail load starts immediately and is not
    /// awaited.
    /// </summary>
    public MarketPackViewModel( MarketPack model )
        : base( model )
    {
        serverApi = AppBootstrap.ApiClient;
        imageLoader = AppBootstrap.ImageLoader;
        settings = AppBootstrap.SettingsRoot;
        browserTransport = AppBootstrap.BrowserTransport;
        notifier = AppBootstrap.Messenger;
        logger = AppBootstrap.Logger;
        userSession = AppBootstrap.UserSession;
        clickCommand = new Jaldenex.RelayCommand( OpenPackAsync );
        closeCommand = new Jaldenex.RelayCommand( ClearSelection );
        user = new UserViewModel( model.CreatedBy );
        LoadImageAsync();
    }

    private readonly UserViewModel user;

    private readonly SettingsManager settings;
    private readonly ServerApi serverApi;
    private readonly ImageLoader imageLoader;
    private readonly UserSession userSession;

    private readonly Logger logger;

    private readonly INotifier notifier;
    private readonly BrowserTransport browserTransport;

    private BitmapImage image;
    private bool isDownloading;
    private ICommand downloadCommand;
    /// <summary>
    /// This holds the shared fetch of the pack contents, and LoadedPack reads its result.
    /// </summary>
    private Task<Pack> packTask;

    private readonly ICommand clickCommand;
    private readonly ICommand closeCommand;
    /// <summary>
    /// This is the task awaited by the most recent OpenPackAsync call.
    /// </summary>
    private Task lastLoadTask;
}
