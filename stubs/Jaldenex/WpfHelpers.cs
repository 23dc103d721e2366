// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// WPF helpers: finding an element's ScrollViewer and random colours.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jaldenex.WPF.Controls
{
    public static class UIElementExtensions
    {
        /// <summary>The first ScrollViewer in the element's visual tree (the element itself included), or null.</summary>
        public static ScrollViewer GetScrollViewer(this FrameworkElement element)
        {
            return FindScrollViewer(element);
        }

        static ScrollViewer FindScrollViewer(DependencyObject node)
        {
            if (node is ScrollViewer scrollViewer)
                return scrollViewer;
            int count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                var found = FindScrollViewer(VisualTreeHelper.GetChild(node, i));
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace Jaldenex
{
    public static class BrushUtil
    {
        static readonly Random random = new Random();

        /// <summary>A random colour with the given alpha; with bright, each channel is at least 128.</summary>
        public static Color GetRandomColor(int alpha, bool bright)
        {
            int min = bright ? 128 : 0;
            lock (random)
                return Color.FromArgb((byte)alpha, (byte)random.Next(min, 256), (byte)random.Next(min, 256), (byte)random.Next(min, 256));
        }

        /// <summary>A frozen brush of GetRandomColor(alpha, bright).</summary>
        public static SolidColorBrush GetRandomBrush(int alpha, bool bright)
        {
            var brush = new SolidColorBrush(GetRandomColor(alpha, bright));
            brush.Freeze();
            return brush;
        }
    }
}
