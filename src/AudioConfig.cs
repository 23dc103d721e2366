internal interface AudioConfig
{
    /// <summary>
    /// Takes a plain int, and this interface sets no range for progress.
    /// </summary>
    void SetProgress(int p0);
    void Cancel();
}
