// Test stand-in for WPF's collection view types (see WindowsBase.csproj): a view's sort
// descriptions (the property each names), which the program's lists add; nothing is sorted.
using System.Collections.ObjectModel;

namespace System.ComponentModel
{
    public interface ICollectionView
    {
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
