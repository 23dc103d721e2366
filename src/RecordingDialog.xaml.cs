/*
 * Shows a countdown that starts when the content is first rendered, displays the remaining time in
 * tenths of a second, and closes with a true result once the time runs out. The window's system
 * menu is removed as soon as its handle exists.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

public partial class RecordingDialog
{
    private static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(100);

    private TimeSpan _remainingTime;

    private bool _isStarted;

    public RecordingDialog(TimeSpan duration)
    {
        InitializeComponent();

        _remainingTime = duration;
    }

    protected override void OnContentRendered(EventArgs e)
    {
        base.OnContentRendered(e);

        // The flag keeps the countdown loop from starting twice.
        if (!_isStarted)
        {
            _isStarted = true;
            StartTimer();
        }
    }

    async void StartTimer()
    {
        while (_remainingTime > TimeSpan.Zero)
        {
            // Seconds drops whole minutes, so 65 seconds shows as "5.0". The integer division
            // turns 1.25 seconds into "1.2".
            countdownText.Text = _remainingTime.Seconds + "." + _remainingTime.Milliseconds / 100;
            _remainingTime = _remainingTime.Add(-Tick);
            await Task.Delay(Tick);
        }

        DialogResult = true;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        MouseWindowInfo.RemoveSystemMenu(new WindowInteropHelper(this).Handle);
    }
}
