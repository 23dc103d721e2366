/// <summary>Holds the workspace view model of the main window, for the panels and pages that switch tabs and panels.</summary>
internal static class MainWorkspace
{
    public static WorkspaceViewModel Instance { get; set; }
}
