/*
 * Hosts a log document viewer. On load it hands the viewer and its inner scroll viewer to the view
 * model, refreshes the document and scrolls to the end; on unload it disposes the scroller and
 * clears the view model references. A toggle switches the viewer's maximum zoom between 80 and
 * 200.
 */
using System.Windows;
using System.Windows.Controls;

using Jaldenex;
using Jaldenex.WPF;
using Jaldenex.WPF.Controls;

/// <summary>
/// Logika interakcji dla klasy LoggerControl.xaml
/// </summary>
public partial class LoggerControl : ViewModelGrid
{
    ScrollViewer _scrollViewer;
    FlowScroller _flowScroller;

    private LogViewModel ViewModel => (LogViewModel)DataContext;

    public LoggerControl()
    {
        InitializeComponent();
    }

    private void FlowDocumentScrollViewer_Loaded(object sender, RoutedEventArgs e)
    {
        _flowScroller = new FlowScroller(DocumentViewer);
        _scrollViewer = UIElementExtensions.GetScrollViewer(DocumentViewer);
        ViewModel.FlowDocument = DocumentViewer;
        // The view model gets its own reference here, so it can scroll the log itself.
        ViewModel.Scroll = _scrollViewer;
        ViewModel.RefreshDocument();
        // Null-conditional because GetScrollViewer may not find a scroll viewer inside the
        // template.
        _scrollViewer?.ScrollToEnd();
    }

    private void FlowDocumentScrollViewer_OnUnloaded(object sender, RoutedEventArgs e)
    {
        _flowScroller.Dispose();
        ViewModel.FlowDocument = null;
        ViewModel.Scroll = null;
    }
    
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            // Only on becoming visible, so the newest entries show again after the control was
            // hidden.
            _scrollViewer?.ScrollToEnd();
        }
    }

    private void ButtonBase_OnChecked(object sender, RoutedEventArgs e)
    {
        DocumentViewer.MaxZoom = 80d;
    }

    private void ButtonBase_OnUnchecked(object sender, RoutedEventArgs e)
    {
        DocumentViewer.MaxZoom = 200d;
    }
}
