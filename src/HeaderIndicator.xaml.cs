/*
 * Enables a SpeechLevelViewModel's timer only while the view is visible and disables it on unload.
 */
using Jaldenex.WPF.Controls;
using System.Windows;

public partial class HeaderIndicatorView : ViewModelGrid
{
    public HeaderIndicatorView()
    {
        InitializeComponent();
        this.IsVisibleChanged += HeaderIndicator_IsVisibleChanged;
        this.Unloaded += HeaderIndicator_Unloaded;
    }

    private void HeaderIndicator_Unloaded(object sender, RoutedEventArgs e)
    {
        (this.DataContext as SpeechLevelViewModel)?.SetTimerEnabled(false);
        // Both handlers detach on unload, so this instance stops touching the view model
        // afterwards.
        this.IsVisibleChanged -= HeaderIndicator_IsVisibleChanged;
        this.Unloaded -= HeaderIndicator_Unloaded;
    }

    private void HeaderIndicator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        (this.DataContext as SpeechLevelViewModel)?.SetTimerEnabled(this.IsVisible);
    }
}
