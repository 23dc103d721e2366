namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Browsers the extension host knows.
    /// </summary>
    public enum WebBrowserType
    {
        Chrome,
        Chromium,
        Firefox,
        FireFox,
        Opera,
        Vivaldi,
        Yandex
    }
}
