// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// the attached hover behaviours' shared popup wait.
namespace Jaldenex.WPF.Controls
{
    /// <summary>
    /// In the library, a hover popup waits a moment before it opens, and a view can clear that wait
    /// when it opens a popup itself. No view of the program starts such a wait through this
    /// stand-in, so there is never a wait to clear.
    /// </summary>
    public static class Behaviours
    {
        /// <summary>Drops the pending popup wait, if any, so it does not open over the caller's popup.</summary>
        public static void ClearCurrentPopupWait()
        {
        }
    }
}
