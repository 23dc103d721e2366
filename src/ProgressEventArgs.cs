/// <summary>
/// Four activity states; Working is zero and so the default.
/// </summary>
internal enum ProgressEventArgs
{
    Working,
    Paused,
    Preparing,
    Recording
}
