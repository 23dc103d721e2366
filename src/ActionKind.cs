/// <summary>
/// Distinguishes taking no action from opening a change log or an external URL; None is zero, so it
/// is the default.
/// </summary>
public enum ActionKind {
    None,
    OpenChangeLog,
    OpenExternalUrl
}
