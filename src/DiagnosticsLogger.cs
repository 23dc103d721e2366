using System.Collections.ObjectModel;

/// <summary>
/// Keeps the recording sessions of the running program, newest last, for the log viewer.
/// </summary>
internal class DiagnosticsLogger
{
    public ObservableCollection<RecordingSession> Items { get; } = new ObservableCollection<RecordingSession>();

    public RecordingSession SelectedItem { get; set; }

    public RecordingSession CreateRecordingSession()
    {
        var session = new RecordingSession();
        Items.Add(session);
        return session;
    }
}
