// Test stand-in for WPF's Application (see PresentationFramework.csproj): there is no running
// application in the tests.
namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;

        public ResourceDictionary Resources => null;

        public event System.Windows.Threading.DispatcherUnhandledExceptionEventHandler DispatcherUnhandledException;
    }

    public class Window : System.Windows.Threading.DispatcherObject
    {
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
        {
        }
    }

    public class ResourceDictionary
    {
        public object this[object key] => null;

        public bool Contains(object key) => false;
    }

    public enum FrameworkPropertyMetadataOptions
    {
        None
    }

    public class FrameworkPropertyMetadata : PropertyMetadata
    {
        public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback propertyChangedCallback)
        {
        }
    }
}
