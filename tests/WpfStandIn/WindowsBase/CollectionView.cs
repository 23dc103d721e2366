// Test stand-in for WPF's collection view types (see WindowsBase.csproj): a view's filter and
// sort descriptions (the property each names), which the program's lists set; nothing is filtered
// or sorted.
using System.Collections.ObjectModel;

namespace System.ComponentModel
{
    public interface ICollectionView
    {
        Predicate<object> Filter { get; set; }

        SortDescriptionCollection SortDescriptions { get; }
    }

    public class SortDescriptionCollection : Collection<SortDescription>
    {
    }

    public struct SortDescription
    {
        public SortDescription(string propertyName, ListSortDirection direction)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
