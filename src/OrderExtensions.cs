using System.Collections.ObjectModel;
using Ixrelio.Common.Model;

/// <summary>
/// Renumbers the Order of categories, commands and editor phrases by their position in the list,
/// after an insert, move or removal. Order is saved with the item, and loading and merging sort by
/// it (PackStore), so it must follow the list.
/// </summary>
internal static class OrderExtensions
{
    public static void Order(this ObservableCollection<PackCategory> categories)
    {
        for (int i = 0; i < categories.Count; i++)
            categories[i].Order = i;
    }

    public static void Order(this ObservableCollection<IxrelioCommand> commands)
    {
        for (int i = 0; i < commands.Count; i++)
            commands[i].Order = i;
    }

    public static void Order(this ObservableCollection<ItemModel> phrases)
    {
        for (int i = 0; i < phrases.Count; i++)
            phrases[i].Order = i;
    }
}
