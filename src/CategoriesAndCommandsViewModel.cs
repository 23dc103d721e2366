/*
 * Keeps Count equal to the total number of commands across every category in an observable
 * collection. It listens to the category collection and to each category's Commands collection,
 * and moves the command subscriptions as categories are added, replaced or removed. Every change
 * of either kind recomputes the whole sum. SetCategories switches to another collection using the
 * same steps, and CleanUp detaches all handlers.
 */
using Ixrelio.Common.Model;
using Jaldenex;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

internal class CategoriesAndCommandsViewModel : NamedCountViewModel
{
    ObservableCollection<PackCategory> Source;

    public CategoriesAndCommandsViewModel(string nameCode, ObservableCollection<PackCategory> collection) 
        : base(nameCode)
    {
        Source = collection;
        Source.CollectionChanged += Categories_CollectionChanged;
        foreach (var item in Source)
            item.Commands.CollectionChanged += Commands_CollectionChanged;
        // The handler ignores its arguments, so calling it with nulls just sets the first count
        // and announces it.
        Commands_CollectionChanged(null, null);
    }

    public void SetCategories(ObservableCollection<PackCategory> newCollection)
    {
        foreach (var item in Source)
            item.Commands.CollectionChanged -= Commands_CollectionChanged;
        Source.CollectionChanged -= Categories_CollectionChanged;

        Source = newCollection;

        Source.CollectionChanged += Categories_CollectionChanged;
        foreach (var item in Source)
            item.Commands.CollectionChanged += Commands_CollectionChanged;
        Commands_CollectionChanged(null, null);
    }

    private void Categories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (PackCategory item in e.NewItems.Cast<PackCategory>())
                    item.Commands.CollectionChanged += Commands_CollectionChanged;
                break;
            case NotifyCollectionChangedAction.Replace:
                foreach (PackCategory item in e.OldItems.Cast<PackCategory>())
                    item.Commands.CollectionChanged -= Commands_CollectionChanged;
                foreach (PackCategory item in e.NewItems.Cast<PackCategory>())
                    item.Commands.CollectionChanged += Commands_CollectionChanged;
                break;
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Reset:
                // ObservableCollection raises Reset without OldItems, so the null check keeps that
                // case from throwing.
                if (e.OldItems != null)
                    foreach (PackCategory item in e.OldItems.Cast<PackCategory>())
                        item.Commands.CollectionChanged -= Commands_CollectionChanged;
                break;
            // Move keeps the same categories, so no subscriptions need to change.
            default:
                break;
        }

        Commands_CollectionChanged(null, null);
    }

    private void Commands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Categories holding 3, 0 and 2 commands give "5".
        Count = Source.Sum(x => x.Commands.Count).ToString();
        RaisePropertyChangedExplicit(nameof(Count));
    }

    public override void CleanUp()
    {
        foreach (var item in Source)
            item.Commands.CollectionChanged -= Commands_CollectionChanged;
        Source.CollectionChanged -= Categories_CollectionChanged;

        base.CleanUp();
    }
}
