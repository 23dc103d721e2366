namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Where a web page navigation step moves from the selected element.
    /// </summary>
    public enum WebPageNavigateAction
    {
        Next,
        Previous,
        Parent,
        Child
    }
}
