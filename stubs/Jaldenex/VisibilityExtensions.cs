// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// turning a flag into a WPF Visibility.
using System.Windows;

namespace Jaldenex.WPF
{
    public static class VisibilityExtensions
    {
        /// <summary>Visible for true, Collapsed for false.</summary>
        public static Visibility ToVisibility(this bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
