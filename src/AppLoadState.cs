/// <summary>
/// Four states of loading and unloading; Unloaded is zero and so the default.
/// </summary>
public enum AppLoadState {
    Unloaded,
    Loading,
    Loaded,
    Unloading
}
