/*
 * Applies drag-and-drop in a WPF editor to pack data, and pages publications in from a server.
 * PackDragDropController reads the drop target from the element's DataContext and the dragged item
 * from the drag data. It then reorders or moves commands, categories and packs in their
 * collections and calls Order on the receiving collection. PublicationLoader fills one observable
 * list ten items at a time: RefreshAsync replaces the list with the first page and AppendAsync
 * adds the next. A transport event can switch whose publications are listed. Configure must run
 * before either loader method.
 */
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

internal class PackDragDropController
{
    /// <summary>
    /// Supplies Packs for HandlePackDrop; it is null until SetSettings runs.
    /// </summary>
    private ScriptDocument settings;

    /// <summary>
    /// The pack that command and category drops act on; every handler except HandlePackDrop returns
    /// without change while it is null.
    /// </summary>
    private Pack activePack;

    public ScriptDocument Settings
    {
        get { return settings; }
        private set { settings = value; }
    }

    public void SetSettings(ScriptDocument newSettings)
        => Settings = newSettings;

    public Pack ActivePack
    {
        get { return activePack; }
        set { activePack = value; }
    }

    /// <summary>
    /// A dragged command moves to the target's position. A dragged category only gets the Move
    /// effect and the data is not changed; any other payload leaves Effects as it is.
    /// </summary>
    public void HandleCommandDrop(FrameworkElement element, DragEventArgs e)
    {
        IxrelioCommand targetCommand = (element.DataContext as CommandViewModel)?.Model;
        IxrelioCommand draggedCommand = (e.Data.GetData(typeof(CommandViewModel)) as CommandViewModel)?.Model;
        PackCategory draggedCategory = (e.Data.GetData(typeof(PackCategoryViewModel)) as PackCategoryViewModel)?.Model;
        if (targetCommand == null || ActivePack == null) return;

        if (draggedCommand != null)
        {
            e.Effects = DragDropEffects.Move;
            if (draggedCommand == targetCommand) return;

            // First throws if no category of the active pack holds the command, so both commands
            // must belong to ActivePack.
            PackCategory targetCategory = ActivePack.Categories.First(c => c.Commands.Contains(targetCommand));
            PackCategory sourceCategory = ActivePack.Categories.First(c => c.Commands.Contains(draggedCommand));
            if (targetCategory == sourceCategory)
            {
                int oldIndex = targetCategory.Commands.IndexOf(draggedCommand);
                int newIndex = targetCategory.Commands.IndexOf(targetCommand);
                // Move removes and then reinserts, so the dragged command ends after the target
                // when moving down and before it when moving up. In [A,B,C], dropping A on C gives
                // [B,C,A]; dropping C on A gives [C,A,B].
                targetCategory.Commands.Move(oldIndex, newIndex);
            }
            else
            {
                // Because the command is removed first and the index is read afterward, it always
                // lands just before the target. Only the target category is ordered.
                sourceCategory.Commands.Remove(draggedCommand);
                int insertIndex = targetCategory.Commands.IndexOf(targetCommand);
                targetCategory.Commands.Insert(insertIndex, draggedCommand);
            }
            targetCategory.Commands.Order();
        }
        else if (draggedCategory != null)
        {
            e.Effects = DragDropEffects.Move;
        }
    }

    /// <summary>
    /// A dragged category takes the target's place among the active pack's categories; a dragged
    /// command goes to the top of the target category.
    /// </summary>
    public void HandleCategoryDrop(FrameworkElement element, DragEventArgs e)
    {
        PackCategory targetCategory = (element.DataContext as PackCategoryViewModel)?.Model;
        PackCategory draggedCategory = (e.Data.GetData(typeof(PackCategoryViewModel)) as PackCategoryViewModel)?.Model;
        IxrelioCommand draggedCommand = (e.Data.GetData(typeof(CommandViewModel)) as CommandViewModel)?.Model;
        if (targetCategory == null || ActivePack == null) return;

        if (draggedCategory != null)
        {
            e.Effects = DragDropEffects.Move;
            if (draggedCategory == targetCategory) return;

            int oldIndex = ActivePack.Categories.IndexOf(draggedCategory);
            int newIndex = ActivePack.Categories.IndexOf(targetCategory);
            // The same Move rule applies: the dragged category ends after the target when dragged
            // down and before it when dragged up.
            ActivePack.Categories.Move(oldIndex, newIndex);
            ActivePack.Categories.Order();
        }
        else if (draggedCommand != null)
        {
            e.Effects = DragDropEffects.Move;
            PackCategory sourceCategory = ActivePack.Categories.First(c => c.Commands.Contains(draggedCommand));
            // Dropping a command on its own category changes nothing, although the Move effect is
            // already set.
            if (targetCategory == sourceCategory) return;

            sourceCategory.Commands.Remove(draggedCommand);
            targetCategory.Commands.Insert(0, draggedCommand);
            targetCategory.Commands.Order();
        }
        else
        {
            // Neither payload is recognised, so the drop is refused.
            e.Effects = DragDropEffects.None;
        }
    }

    /// <summary>
    /// Works on Settings.Packs through each view model's Model and does not use ActivePack. Without
    /// both pack view models the drop is ignored and Effects is left unset.
    /// </summary>
    public void HandlePackDrop(FrameworkElement element, DragEventArgs e)
    {
        PackViewModel targetPack = element.DataContext as PackViewModel;
        PackViewModel draggedPack = e.Data.GetData(typeof(PackViewModel)) as PackViewModel;
        if (targetPack == null || draggedPack == null) return;

        e.Effects = DragDropEffects.Move;
        if (draggedPack == targetPack) return;

        int oldIndex = Settings.Packs.IndexOf(draggedPack.Model);
        int newIndex = Settings.Packs.IndexOf(targetPack.Model);
        Settings.Packs.Move(oldIndex, newIndex);
        Settings.Packs.Order();
    }

    /// <summary>
    /// Unlike the other handlers, this reads model objects rather than view models from both the
    /// target and the drag data, and it never sets Effects.
    /// </summary>
    public void HandleCommandToPackDrop(FrameworkElement element, DragEventArgs e)
    {
        Pack targetPack = element.DataContext as Pack;
        IxrelioCommand draggedCommand = e.Data.GetData(typeof(IxrelioCommand)) as IxrelioCommand;
        PackCategory draggedCategory = e.Data.GetData(typeof(PackCategory)) as PackCategory;
        if (targetPack == null || ActivePack == null) return;

        if (draggedCommand != null && targetPack != ActivePack)
        {
            // The value read from the drag data is replaced by the command's own category in the
            // active pack, which becomes the source; First throws if no category holds the
            // command.
            draggedCategory = ActivePack.Categories.First(c => c.Commands.Contains(draggedCommand));
            PackCategory firstCategory = targetPack.Categories.FirstOrDefault();
            // A target pack with no categories cannot take the command, so nothing moves.
            if (firstCategory == null) return;

            draggedCategory.Commands.Remove(draggedCommand);
            // Add appends, so the command starts at the end of the target's first category.
            firstCategory.Commands.Add(draggedCommand);
            firstCategory.Commands.Order();
        }
        else if (draggedCategory != null)
        {
            // When the target is ActivePack itself, Remove followed by Add moves the category to
            // the end before Order runs.
            ActivePack.Categories.Remove(draggedCategory);
            targetPack.Categories.Add(draggedCategory);
            targetPack.Categories.Order();
        }
    }
}

internal class PublicationLoader
{
    private Logger logger;

    private INotifier notifier;

    private UserSession session;

    private ServerApi serverApi;

    /// <summary>
    /// Time of the last refresh that filled the list; together with refreshInterval it throttles
    /// RefreshAsync.
    /// </summary>
    private DateTime lastRefresh;

    private TimeSpan refreshInterval;

    /// <summary>
    /// Set when a next-page request returns no items; AppendAsync stays off until a refresh or a
    /// list switch clears it.
    /// </summary>
    private bool allLoaded;

    /// <summary>
    /// Keeps RefreshAsync and AppendAsync from overlapping; each sets it before awaiting and clears
    /// it in finally.
    /// </summary>
    private bool isLoading;

    private PackStore packStore;

    private readonly ObservableCollection<Publication> publications = new ObservableCollection<Publication>();

    public ObservableCollection<Publication> Publications => publications;

    /// <summary>The user whose publications are listed; null lists everyone's in the market's language.</summary>
    private Guid? listUserId;

    /// <summary>
    /// Also subscribes to the transport, so calling this twice subscribes twice.
    /// </summary>
    public void Configure(UserSession userSession, PackStore store, INotifier notifierService, ServerApi api, TimeSpan interval, Logger log, BrowserTransport transport)
    {
        packStore = store;
        session = userSession;
        notifier = notifierService;
        serverApi = api;
        refreshInterval = interval;
        logger = log;
        transport.PublicationsChanged += OnPublicationsChanged;
    }

    /// <summary>
    /// A user's list is asked for (an author's name clicked, or the publications just sent): the
    /// list shows that user's publications, those sent or else the first page from the server, and
    /// paging goes on through that user's list.
    /// </summary>
    private async void OnPublicationsChanged(object sender, PublicationsChangedEventArgs e)
    {
        listUserId = e.ListId;
        allLoaded = false;
        // Clearing first makes Count zero, so the interval check in RefreshAsync does not hold
        // back the refresh that follows.
        Publications.Clear();
        if (e.Publications == null)
        {
            await RefreshAsync();
            return;
        }
        foreach (Publication item in e.Publications)
        {
            Publications.Add(item);
        }
        // Counts the sent list as a refresh, so a RefreshAsync call within the interval keeps it.
        lastRefresh = DateTime.Now;
    }

    /// <summary>Empties the list and goes back to everyone's publications.</summary>
    public void Clear()
    {
        // allLoaded and lastRefresh are kept. The empty list lifts the throttle, but AppendAsync
        // stays off after the end was reached until RefreshAsync brings a page.
        listUserId = null;
        Publications.Clear();
    }

    private string GetPage(int skip)
    {
        // skip is how many items to pass over and 10 is the page size.
        return listUserId.HasValue ? serverApi.GetProfilePublications(listUserId.Value, skip, 10) : serverApi.GetPublications(packStore.CurrentFilter, skip, 10);
    }

    private Publication[] LoadFirstPage()
    {
        try
        {
            // Any failure, from the request or from the JSON, is logged and turned into null.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Publication[]>(GetPage(0));
        }
        catch (Exception ex)
        {
            logger.Log(ex, LogLevel.Extended);
            return null;
        }
    }

    private Publication[] LoadNextPage()
    {
        try
        {
            // The count already shown is the skip: with 20 loaded, the request starts at the 21st
            // item.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Publication[]>(GetPage(Publications.Count));
        }
        catch (Exception ex)
        {
            logger.Log(ex, LogLevel.Extended);
            return null;
        }
    }

    public async Task RefreshAsync()
    {
        // With a five-minute interval and a non-empty list refreshed two minutes ago, the call
        // returns without making a request.
        if (session.User == null || isLoading || (Publications.Count > 0 && DateTime.Now - lastRefresh < refreshInterval))
        {
            return;
        }

        isLoading = true;
        try
        {
            Publication[] page = await Task.Run(() => LoadFirstPage());
            // A failed (null) first page leaves the current list and the refresh time as they are,
            // so the next call tries again at once; an empty one empties the list.
            if (page != null)
            {
                Publications.Clear();
                allLoaded = false;
                foreach (Publication item in page)
                {
                    Publications.Add(item);
                }

                // Set only after a page came back, so the throttle counts from the last refresh
                // that succeeded.
                lastRefresh = DateTime.Now;
            }
        }
        catch
        {
            // Shown for failures the loaders did not turn into null; the list stays as it was.
            notifier.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), NotificationType.Problem, 3.0, null, false);
        }
        finally
        {
            isLoading = false;
        }
    }

    public async Task AppendAsync()
    {
        if (session.User == null || allLoaded || isLoading)
        {
            return;
        }

        isLoading = true;
        try
        {
            Publication[] page = await Task.Run(() => LoadNextPage());
            // A failed page leaves allLoaded false, so the next call retries from the same skip.
            if (page == null)
            {
                return;
            }

            // Only an empty page ends paging; a page with fewer than ten items still lets the next
            // call ask again.
            if (page.Length == 0)
            {
                allLoaded = true;
                return;
            }

            foreach (Publication item in page)
            {
                Publications.Add(item);
            }
        }
        catch
        {
            notifier.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), NotificationType.Problem, 3.0, null, false);
        }
        finally
        {
            isLoading = false;
        }
    }
}
