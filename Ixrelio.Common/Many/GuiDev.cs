using System.Globalization;

namespace Ixrelio.Common.Many
{
    /// <summary>
    /// The interface language sent to the server with requests.
    /// </summary>
    public static class GuiDev
    {
        /// <summary>
        /// Name of the current UI culture, e.g. "en-US".
        /// </summary>
        public static string CurrentCulture
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }
    }
}
