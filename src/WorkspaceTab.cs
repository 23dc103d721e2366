using System.Windows;
using Jaldenex;

/// <summary>
/// One tab of the workspace: its title (a string resource key, changed by the commands tab to "_Editor"
/// or "_Publisher") and the page it shows.
/// </summary>
internal class WorkspaceTab : ViewModelBase
{
    private string text;

    public WorkspaceTab(string text, FrameworkElement page)
    {
        this.text = text;
        Page = page;
    }

    public string Text
    {
        get { return text; }
        set
        {
            text = value;
            RaisePropertyChanged(nameof(Text));
        }
    }

    public FrameworkElement Page { get; }
}
