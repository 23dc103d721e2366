using System.Collections.ObjectModel;

/// <summary>
/// Renumbers the Order of categories, commands and editor phrases by their position in the list,
/// after an insert, move or removal. Order is saved with the item, and loading and merging sort by
/// it (PackStore), so it must follow the list.
/// </summary>
internal static class OrderExtensions
{
    public static void Order<T>(this ObservableCollection<T> items)
    {
        for (int i = 0; i < items.Count; i++)
            ((dynamic)items[i]).Order = i;
    }
}
