namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Method of an HTTP request step; the names are shown as they are.
    /// </summary>
    public enum HttpWebRequestMethod
    {
        POST,
        GET,
        PUT,
        DELETE
    }
}
