// Test stand-in for WPF's Application (see PresentationFramework.csproj): there is no running
// application until a test creates one, as the program's App does, to hold the program's strings.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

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

    /// <summary>
    /// Keyed resources and merged dictionaries. A Source "/Assembly;component/Folder/File.xaml" is read
    /// from Folder/File.xaml beside the tests (the test project copies the program's file there); only
    /// its strings (sys:String) are kept.
    /// </summary>
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> entries = new Dictionary<object, object>();
        private Uri source;

        public Collection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                var path = value.OriginalString.Substring(value.OriginalString.IndexOf(";component/") + ";component/".Length);
                XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
                foreach (var element in XDocument.Load(Path.Combine(AppContext.BaseDirectory, path)).Root.Elements().Where(e => e.Name.LocalName == "String"))
                    entries[(string)element.Attribute(x + "Key")] = element.Value;
            }
        }

        public object this[object key]
        {
            get
            {
                if (entries.TryGetValue(key, out var value))
                    return value;
                // The last merged dictionary that holds the key wins, as in WPF.
                return MergedDictionaries.LastOrDefault(d => d.Contains(key))?[key];
            }
            set { entries[key] = value; }
        }

        public bool Contains(object key) => entries.ContainsKey(key) || MergedDictionaries.Any(d => d.Contains(key));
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

namespace System.Windows.Data
{
    /// <summary>The default view of a list: it only holds its filter and sort descriptions.</summary>
    public class CollectionViewSource
    {
        public static System.ComponentModel.ICollectionView GetDefaultView(object source) => new ListView();

        private class ListView : System.ComponentModel.ICollectionView
        {
            public Predicate<object> Filter { get; set; }

            public System.ComponentModel.SortDescriptionCollection SortDescriptions { get; } = new System.ComponentModel.SortDescriptionCollection();
        }
    }
}
