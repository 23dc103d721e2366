/// <summary>
/// Chooses what to capture: nothing, a dump, or an EtwLog. None is zero and so the default.
/// </summary>
internal enum CaptureKind
{
    None,
    Dump,
    EtwLog
}
