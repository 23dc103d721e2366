/*
 * Shows a scroll viewer that pads its content above and below by its own height once the control
 * is visible and measured, then nudges the scroll position when it still sits at the top. A
 * visibility change before loading defers the work to a one-shot Loaded handler. Hit testing
 * succeeds only while the mouse is over the content grid.
 */
using Jaldenex.WPF.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public class AutoScrollViewer : FlowScrollViewer
{
    public static readonly DependencyProperty ContentMarginProperty =
        DependencyProperty.Register("ContentMargin", typeof(Thickness), typeof(AutoScrollViewer),
            new PropertyMetadata(new Thickness(0, 2000, 0, 0)));

    /// <summary>
    /// Scroll distance passed to Scroll, negated, when the viewer is still at the top.
    /// </summary>
    private int scrollStep = 100;
    private int contentLeftInset = 4;

    public Thickness ContentMargin
    {
        get => (Thickness)GetValue(ContentMarginProperty);
        set => SetValue(ContentMarginProperty, value);
    }

    public int ScrollStep { get => scrollStep; set => scrollStep = value; }
    public int ContentLeftInset { get => contentLeftInset; set => contentLeftInset = value; }

    public AutoScrollViewer()
    {
        IsVisibleChanged += OnIsVisibleChanged;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsLoaded)
        {
            // Already loaded, so sizes can be read now rather than waiting for Loaded.
            CalcScroll();
        }
        else
        {
            // Removing before adding keeps at most one OnLoaded subscription when visibility flips
            // several times before loading.
            Loaded -= OnLoaded;
            Loaded += OnLoaded;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        Loaded -= OnLoaded;
        CalcScroll();
    }

    private async void CalcScroll()
    {
        //poczekaj zeby zostaly wymierzone wysokosc i szerokosc kontrolek
        while (ActualHeight <= 0.01 && DataContext != null) await Task.Delay(10);
        
        // Sizing the top and bottom margins to the viewport lets content start fully out of view;
        // with ActualHeight 300 this gives Thickness(4, 300, 0, 300).
        ContentMargin = new Thickness(ContentLeftInset, ActualHeight, 0, ActualHeight);

        if (IsVisible && VerticalOffset <= 0.01)
        {

            Scroll(-ScrollStep);
            await Task.Delay(10);

            ScrolledToStartCommand = ScrolledToEndCommand;
        }
    }

    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
    {
        // Content must be a Grid or the cast throws; returning null when the mouse is off the grid
        // lets clicks reach whatever lies beneath.
        return ((Grid)Content).IsMouseOver ? base.HitTestCore(hitTestParameters) : null;
    }
}
