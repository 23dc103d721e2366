using Jaldenex.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для MarketControl.xaml
/// </summary>
public partial class MarketControl : ViewModelScrollViewer
{
    /// <summary>
    /// The opened pack or publication is kept by BrowserTransport, so the panel that shows it
    /// takes the transport as its DataContext.
    /// </summary>
    public MarketControl()
    {
        InitializeComponent();
        SelectionPanel.DataContext = AppBootstrap.BrowserTransport;
    }

    /// <summary>The market list is loaded again when the tab is shown and the list is older than the refresh interval.</summary>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
            AppBootstrap.PackStore.RefreshIfStale();
    }

    /// <summary>
    /// Reaching the end loads more: the next packs, then the publications. A list shorter than the
    /// view is at its end too, so each page that comes in asks for the next until none is left.
    /// Inner viewers (the search box, the opened pack) raise the same event and are left out.
    /// </summary>
    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (e.OriginalSource == this && (e.VerticalChange != 0 || e.ExtentHeightChange != 0) && VerticalOffset >= ScrollableHeight)
            ((MarketplaceViewModel)DataContext).LoadMoreDataCommand.Execute(null);
    }
}
