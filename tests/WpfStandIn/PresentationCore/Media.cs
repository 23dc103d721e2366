// Test stand-in for WPF's geometry and brush types that the command editor's palette loads (see PresentationCore.csproj).
namespace System.Windows.Media
{
    public abstract class Geometry { }

    public sealed class StreamGeometry : Geometry { }

    public abstract class Brush { }

    public sealed class SolidColorBrush : Brush { }
}
