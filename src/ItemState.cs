/// <summary>
/// Display states of an item; New is zero and so the default.
/// </summary>
public enum ItemState {
    New,
    Duplicate,
    Sayed,
    Info,
    Success,
    Error,
    Default,
    Removing
}
