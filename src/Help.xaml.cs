/*
 * Shows a help document whose second top-level block is a changelog section filled from the API
 * client in pages of up to five entries. Showing the panel, or a pending navigation request, loads
 * the first page together with a version line. Scrolling near the bottom afterwards appends later
 * pages. Both loaders share the flags changeLogHaveLoad and changeLogIsOver, and they treat the
 * loading overlay's visibility as a busy marker, set before each await, so only one request runs
 * at a time. The scroll position is kept in the view model and restored when the control loads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Ixrelio.Common.Model;
using Jaldenex;
using Jaldenex.WPF.Controls;
using Newtonsoft.Json;

public partial class HelpPage : Div
{
    /// <summary>
    /// Position of the changelog Section among the document's top-level blocks, read by both
    /// loaders and by the navigation branch.
    /// </summary>
    private const int ChangeLogSectionIndex = 1;

    private ScrollViewer scroller;
    private FlowScroller flowScroller;
    /// <summary>
    /// Set only after the first page loads successfully; from then on, reaching the bottom calls
    /// FillChangeLogSection instead.
    /// </summary>
    private bool changeLogHaveLoad;
    /// <summary>
    /// Set when a later page comes back empty, which makes every further call to either loader
    /// return at once.
    /// </summary>
    private bool changeLogIsOver;

    private HelpViewModel ViewModel => DataContext as HelpViewModel;

    public HelpPage()
    {
        InitializeComponent();
        Loaded += Help_Loaded;
        Unloaded += Help_Unloaded;
        IsVisibleChanged += HelpUC_IsVisibleChanged;
    }

    private async void HelpUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The flag is cleared before the await, so a second visibility change during the load
        // doesn't repeat the navigation.
        if (AppBootstrap.BrowserTransport.NavigateToChangeLog)
        {
            AppBootstrap.BrowserTransport.NavigateToChangeLog = false;
            await LoadChangeLogAsync();
            // Runs even if LoadChangeLogAsync returned early, so a changelog that is already
            // loaded is still scrolled into view.
            DocumentViewer?.Document.Blocks.ElementAt(ChangeLogSectionIndex).BringIntoView();
        }
        // The first page loads when the panel is first shown; later pages follow the scroll.
        else if (IsVisible)
        {
            await LoadChangeLogAsync();
        }
    }

    private void Help_Unloaded(object sender, RoutedEventArgs e)
    {
        flowScroller.Dispose();
        DocumentViewer.Document = null;
        Unloaded -= Help_Unloaded;
        if (scroller != null)
        {
            scroller.ScrollChanged -= Scroller_ScrollChanged;
            scroller = null;
        }
    }

    private void Help_Loaded(object sender, RoutedEventArgs e)
    {
        // Detaching here makes this setup run only on the first Loaded event.
        Loaded -= Help_Loaded;
        flowScroller = new FlowScroller(DocumentViewer);
        scroller = DocumentViewer.GetScrollViewer();
        if (scroller != null)
        {
            scroller.ScrollChanged += Scroller_ScrollChanged;
            // Restores the offset that Scroller_ScrollChanged last stored in the view model.
            scroller.ScrollToVerticalOffset(ViewModel.VerticalOffset);
        }
    }

    public async void FillChangeLogSection()
    {
        // A visible overlay means a load is in flight, so a second call returns instead of sending
        // an overlapping request.
        if (DocumentViewer == null || changeLogIsOver || LoadingOverlay.Visibility == Visibility.Visible || !(DocumentViewer.Document.Blocks.ElementAt(ChangeLogSectionIndex) is Section s)) return;
        LoadingOverlay.Visibility = Visibility.Visible;
        // Read here on the UI thread: the document's blocks belong to it.
        int offset = s.Blocks.Count / 2;
        // Each entry adds two blocks, a heading and a list, so halving the count skips the single
        // version line by integer division. For example, the version line plus five entries is 11
        // blocks, and 11 / 2 gives offset 5.
        List<ChangeLog> changes = await Task.Run(() =>
        {
            try
            {
                return JsonConvert.DeserializeObject<List<ChangeLog>>(AppBootstrap.ApiClient.GetChangelog(offset, 5));
            }
            catch
            {
                return null;
            }
        });
        // Null comes from a failed request or parse caught below; the overlay is hidden so the
        // next scroll can retry.
        if (changes == null)
        {
            LoadingOverlay.Visibility = Visibility.Collapsed;
            AppBootstrap.Notifier.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), Ixrelio.Common.Enums.NotificationType.Warning);
            return;
        }
        // An empty page marks the end of the changelog.
        if (changes.Count == 0)
        {
            changeLogIsOver = true;
            LoadingOverlay.Visibility = Visibility.Collapsed;
            return;
        }
        // Each entry becomes a heading paragraph (version at size 14, gray date at size 12)
        // followed by a bullet list with one item per change text, appended after the existing
        // blocks.
        foreach (var item in changes.OrderByDescending(c => c.Version))
        {
            Paragraph p = new Paragraph();
            p.Inlines.Add(new Run(item.Version)
            {
                FontSize = 14
            });
            p.Inlines.Add(new Run(" - " + item.Date.ToString("dd.MM.yyyy"))
            {
                Foreground = ResourceExtensions.GetResource<SolidColorBrush>("br_Gray"),
                FontSize = 12
            });
            s.Blocks.Add(p);
            List l = new List();
            foreach (var li in item.ChangeLogItems)
            {
                Paragraph tp = new Paragraph();
                tp.Inlines.Add(new Run(li));
                l.ListItems.Add(new ListItem(tp));
            }

            s.Blocks.Add(l);
        }

        LoadingOverlay.Visibility = Visibility.Collapsed;
    }

    public async Task LoadChangeLogAsync()
    {
        // A section already holding more than five blocks counts as loaded, so no first-page
        // request is sent.
        if (DocumentViewer == null || changeLogHaveLoad || changeLogIsOver || LoadingOverlay.Visibility == Visibility.Visible || !(DocumentViewer.Document.Blocks.ElementAt(ChangeLogSectionIndex) is Section sect) || sect.Blocks.Count > 5) return;
        string versionLine = ResourceExtensions.GetResource("_ApplicationVersion") + ": " + AppEnvironment.Version + (AppEnvironment.IsAdministrator ? " (Administrator)" : "");
        sect.Blocks.Add(new Paragraph(new Run(versionLine)));
        if (sect.Blocks.Count > 5) return;
        LoadingOverlay.Visibility = Visibility.Visible;
        List<ChangeLog> changes = await Task.Run(() =>
        {
            try
            {
                // The first page always asks with arguments 0 and 5.
                return JsonConvert.DeserializeObject<List<ChangeLog>>(AppBootstrap.ApiClient.GetChangelog(0, 5));
            }
            catch
            {
                return null;
            }
        });
        // The version line was the last block added, so removing LastBlock takes it off again.
        if (changes == null)
        {
            // The version line goes again, so a retry adds it once.
            sect.Blocks.Remove(sect.Blocks.LastBlock);
            LoadingOverlay.Visibility = Visibility.Collapsed;
            AppBootstrap.Notifier.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), Ixrelio.Common.Enums.NotificationType.Warning);
            return;
        }
        foreach (var item in changes.OrderByDescending(c => c.Version))
        {
            Paragraph p = new Paragraph();
            p.Inlines.Add(new Run(item.Version)
            {
                FontSize = 14
            });
            p.Inlines.Add(new Run(" - " + item.Date.ToString("dd.MM.yyyy"))
            {
                Foreground = ResourceExtensions.GetResource<SolidColorBrush>("br_Gray"),
                FontSize = 12
            });
            sect.Blocks.Add(p);
            List l = new List();
            foreach (var li in item.ChangeLogItems)
            {
                Paragraph tp = new Paragraph();
                tp.Inlines.Add(new Run(li));
                l.ListItems.Add(new ListItem(tp));
            }

            sect.Blocks.Add(l);
        }
        LoadingOverlay.Visibility = Visibility.Collapsed;
        // Set only on success, so after a failure the next visibility change or bottom scroll
        // tries the first page again.
        changeLogHaveLoad = true;
        // The awaiting caller resumes 200 ms after the blocks are added.
        await Task.Delay(200);
    }

    private async void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Saved on every scroll so Help_Loaded can restore it.
        ViewModel.VerticalOffset = scroller.VerticalOffset;
        // Also true when the content fits without scrolling, because ScrollableHeight and the
        // offset are then 0.
        if (ViewModel.VerticalOffset < 0.1)
        {
            return;
        }
        // Triggers within 200 pixels of the end; with a ScrollableHeight of 1000, any offset above
        // 800 loads more.
        if (ViewModel.VerticalOffset > scroller.ScrollableHeight - 200)
        {
            if (changeLogHaveLoad)
            {
                // Not awaited; later scroll events are held back by the overlay check inside.
                FillChangeLogSection();
            }
            else
            {
                await LoadChangeLogAsync();
            }
        }
    }
}
