/// <summary>
///     Загрузчик ресурсов
/// </summary>
internal interface IResourceLoader
{
    /// <summary>
    ///     Загрузить ресурс в виде массива байтов
    /// </summary>
    byte[] LoadBytes(string name);
    /// <summary>
    ///     Ресурс в формате WAV (иначе MP3)
    /// </summary>
    bool IsWav { get; }
}
