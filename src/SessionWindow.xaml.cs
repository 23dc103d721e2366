/*
 * Runs a modal window over a diagnostic capture handler. Return runs the handler's send command,
 * and the window closes with true when the handler reports that the send has ended. Escape cleans
 * up the handler and closes with false. The window activates itself once it has loaded.
 */
#pragma warning disable 1591
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

public partial class SessionWindow : ShadowWindow {
	
	internal SessionWindow(DiagnosticCaptureHandler vm)
	{
        DataContext = _vm = vm;
        this.InitializeComponent();

        _vm.OnSendEnded = HandleSendEnded;

        this.Loaded += HandlerDialog_Loaded;
    }

    void HandleSendEnded()
    {
        DialogResult = true;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if(e.Key == Key.Return || e.Key == Key.Return)
        {
            _vm.SendCommand?.Execute(null);
            // Returning here keeps Return away from the base key handling.
            return;
        }
        else if (e.Key == Key.Escape)
        {
            _vm.Cleanup();
            DialogResult = false;
        }
        base.OnPreviewKeyDown(e);
    }

    private readonly DiagnosticCaptureHandler _vm;

    void HandlerDialog_Loaded(object sender, RoutedEventArgs e)
    {
        this.Activate();
    }
}
#pragma warning restore 1591
