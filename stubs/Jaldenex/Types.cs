// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// small shared types: the focus request enum and the ordering interface.
namespace Jaldenex
{
    /// <summary>What a view should do with keyboard focus when a view model sets this value.</summary>
    public enum FocusType
    {
        None,
        Begin,
        End,
        Pattern,
        Focus,
        Focused,
        Blurred,
        Force,
        Keyboard,
        SelectAll
    }

    /// <summary>Something with a position in an ordered list.</summary>
    public interface IOrderable
    {
        int Order { get; set; }
    }
}
