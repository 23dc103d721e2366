// Test stand-in for WPF's dispatcher (see WindowsBase.csproj): the tests create no window, so
// nothing is dispatched and these members are only named.
namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        Invalid = -1, Inactive, SystemIdle, ApplicationIdle, ContextIdle, Background, Input, Loaded, Render, DataBind, Normal, Send
    }

    public class Dispatcher
    {
        public static Dispatcher CurrentDispatcher => new Dispatcher();

        public System.Threading.Thread Thread => null;

        public void Invoke(Action callback) => callback();

        public void Invoke(Action callback, DispatcherPriority priority) => callback();
    }

    /// <summary>No dispatcher runs, so the timer never ticks.</summary>
    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
        }
    }

    public class DispatcherObject
    {
        public Dispatcher Dispatcher => null;
    }

    public class DispatcherUnhandledExceptionEventArgs : EventArgs
    {
        public Exception Exception => null;

        public bool Handled { get; set; }
    }

    public delegate void DispatcherUnhandledExceptionEventHandler(object sender, DispatcherUnhandledExceptionEventArgs e);
}

namespace System.Windows.Input
{
    public enum Key
    {
        None, LeftCtrl = 118
    }
}

namespace System.Windows
{
    // LocalizationManager's attached tooltip property is registered when the class is first used
    // (its CurrentLanguage is read by the server calls); it is only named here.
    public class DependencyObject : Threading.DispatcherObject
    {
    }

    public struct DependencyPropertyChangedEventArgs
    {
        public object NewValue => null;
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
    }

    public class DependencyProperty
    {
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata) => new DependencyProperty();
    }
}
