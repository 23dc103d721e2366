using System.IO;

/// <summary>
/// A file sent in a multipart form by RequestHelper.PostMultipart: its content comes from Stream,
/// or from the file at FilePath when no stream is given.
/// </summary>
internal class FormFile
{
    /// <summary>The file name the server receives.</summary>
    public string Name { get; set; }

    public string FilePath { get; set; }

    public Stream Stream { get; set; }

    public string ContentType { get; set; }
}
