// Test stand-in for WPF's geometry and brush types that the command editor's palette loads (see PresentationCore.csproj).
namespace System.Windows.Media
{
    public abstract class Geometry { }

    public sealed class StreamGeometry : Geometry { }

    public abstract class Brush { }

    public sealed class SolidColorBrush : Brush { }
}

namespace System.Windows.Media.Imaging
{
    // The image cache's decoded images (AppBootstrap builds the cache); only named.
    public sealed class BitmapImage { }
}

namespace System.Windows.Media
{
    /// <summary>An element of the visual tree; its children are those its template would build.</summary>
    public abstract class Visual : DependencyObject
    {
        protected virtual int VisualChildrenCount => 0;

        protected virtual Visual GetVisualChild(int index) => null;

        internal int ChildrenCount => VisualChildrenCount;

        internal Visual Child(int index) => GetVisualChild(index);
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => (reference as Visual)?.ChildrenCount ?? 0;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((Visual)reference).Child(childIndex);
    }
}
