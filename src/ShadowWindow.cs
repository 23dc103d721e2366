/*
 * Base window with custom chrome whose default style comes from this assembly's Generic.xaml. It
 * exposes minimize, maximize, restore and close commands, plus a MoveCommand that drags the
 * window. IsShowShadow is turned off while the window is maximized or its height equals the work
 * area height. When the native window is created, the handle is stored, NativeWindowHook is
 * attached to it and the DPI scale is read. The event subscriptions made in the constructor are
 * removed on Unloaded.
 */
using Ixrelio.Common;
using Jaldenex;
using System;
using System.Windows;
using System.Windows.Input;

// The default styles (ShadowWindow's) are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

public class ShadowWindow : Window
{
    public static readonly DependencyProperty IsShowShadowProperty = DependencyProperty.Register(nameof(IsShowShadow), typeof(bool), typeof(ShadowWindow), new PropertyMetadata(true));
    public bool IsShowShadow { get => (bool)GetValue(IsShowShadowProperty); set => SetValue(IsShowShadowProperty, value); }

    public ShadowWindow()
    {
        DefaultStyleKey = typeof(ShadowWindow);

        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        _minimizeCommand = new RelayCommand(Minimize);
        _maximizeCommand = new RelayCommand(Maximize);
        _restoreCommand = new RelayCommand(Restore);
        // CloseCommand hides the window instead of closing it, so the same instance can be shown
        // again.
        _closeCommand = new RelayCommand(Hide);

        SourceInitialized += OnSourceInitialized;
        SizeChanged += OnReSize;

        Unloaded += OnUnloaded;

        MoveAction = DragWindow;
    }

    void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Every handler attached in the constructor is detached here, including this one.
        Unloaded -= OnUnloaded;

        SourceInitialized -= OnSourceInitialized;
        SizeChanged -= OnReSize;
    }

    void OnReSize(object sender, SizeChangedEventArgs e)
    {
        // While maximized, OnStateChanged has already turned the shadow off.
        if (WindowState == WindowState.Maximized)
        {
            return;
        }

        // Heights are compared as truncated integers: a work area 1040 high and a window 1040.4
        // high both give 1040, so the shadow is turned off.
        IsShowShadow = (int) Height != (int) SystemParameters.WorkArea.Height;
    }

    protected override void OnStateChanged(EventArgs e)
    {
        IsShowShadow = WindowState != WindowState.Maximized;

        base.OnStateChanged(e);
    }

    public IntPtr WindowHandle { get; private set; }
    public double DpiScale { get; private set; } = 1.0;

    void OnSourceInitialized(object sender, EventArgs e)
    {
        WindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

        NativeWindowHook.Attach(WindowHandle);

        var source = PresentationSource.FromVisual(this);

        if (source != null)
        {
            // Only the horizontal factor M11 is kept as DpiScale.
            DpiScale = source.CompositionTarget.TransformToDevice.M11;
        }

        IsShowShadow = WindowState != WindowState.Maximized;
    }

    readonly Action<FrameworkElement, MouseButtonEventArgs> MoveAction;
    public Action<FrameworkElement, MouseButtonEventArgs> MoveCommand => MoveAction;

    public void DragWindow(FrameworkElement sender, MouseButtonEventArgs e)
    {
        try
        {
            // The window is restored to Normal before dragging, so DragMove moves a normal-size
            // window.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }

            // DragMove returns when the drag ends, so the grabbing cursor shows only during the
            // drag. DragMove throws when the left button is not down, and the empty catch swallows
            // that.
            sender.Cursor = ResourceExtensions.GetResource<Cursor>("cur_Grabbing");

            DragMove();

            sender.Cursor = ResourceExtensions.GetResource<Cursor>("cur_Grab");
        }
        catch
        {
            // ignored
        }
    }

    readonly ICommand _minimizeCommand;
    public ICommand MinimizeCommand => _minimizeCommand;

    readonly ICommand _maximizeCommand;
    public ICommand MaximizeCommand => _maximizeCommand;

    readonly ICommand _restoreCommand;
    public ICommand RestoreCommand => _restoreCommand;

    readonly ICommand _closeCommand;
    public ICommand CloseCommand => _closeCommand;

    void Minimize()
    {
        WindowState = WindowState.Minimized;
    }

    void Maximize()
    {
        WindowState = WindowState.Maximized;
    }

    void Restore()
    {
        WindowState = WindowState.Normal;
    }
}
