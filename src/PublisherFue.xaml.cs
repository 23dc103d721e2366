/*
 * Hosts a document viewer and detaches its document on unload, so the viewer no longer holds that
 * document.
 */
using Jaldenex.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

/// <summary>
/// Interaction logic for PublisherFue.xaml
/// </summary>
public partial class PublisherFueControl : ViewModelControl
{
    public PublisherFueControl()
    {
        InitializeComponent();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        DocumentViewer.Document = null;
    }
}
