/*
 * Keeps Count equal to the number of rules and static variables that have some content, leaving
 * out entries whose fields are all blank. One handler is attached to both collections and recounts
 * after any collection change. SetSources swaps both sources and recounts, and CleanUp
 * unsubscribes from the current pair.
 */
using Ixrelio.Common.Model;
using Jaldenex;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

internal class RulesAndVariablesViewModel : NamedCountViewModel
{
    ObservableCollection<Rule> sourceCollection1;
    ObservableCollection<StaticVariable> sourceCollection2;

    public RulesAndVariablesViewModel(string nameCode, ObservableCollection<Rule> collection1, ObservableCollection<StaticVariable> collection2) 
        : base(nameCode)
    {
        this.sourceCollection1 = collection1;
        this.sourceCollection2 = collection2;

        this.sourceCollection1.CollectionChanged += SourceCollection_CollectionChanged;
        this.sourceCollection2.CollectionChanged += SourceCollection_CollectionChanged;

        // Called directly with nulls to set and announce the first count; the handler does not use
        // its arguments.
        SourceCollection_CollectionChanged(null, null);
    }

    public void SetSources(ObservableCollection<Rule> newCollection1, ObservableCollection<StaticVariable> newCollection2)
    {
        this.sourceCollection1.CollectionChanged -= SourceCollection_CollectionChanged;
        this.sourceCollection2.CollectionChanged -= SourceCollection_CollectionChanged;

        this.sourceCollection1 = newCollection1;
        this.sourceCollection2 = newCollection2;

        this.sourceCollection1.CollectionChanged += SourceCollection_CollectionChanged;
        this.sourceCollection2.CollectionChanged += SourceCollection_CollectionChanged;

        SourceCollection_CollectionChanged(null, null);
    }

    private void SourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // A rule counts if Word or Replacement has a non-whitespace character, and a variable
        // counts if Key or Value does. For example, rules ("a",""), (" ","") and variables
        // ("k","v"), ("","") give "2".
        this.Count = (this.sourceCollection1.Count(x => !string.IsNullOrWhiteSpace(x.Word) || !string.IsNullOrWhiteSpace(x.Replacement)) 
                    + this.sourceCollection2.Count(x => !string.IsNullOrWhiteSpace(x.Key) || !string.IsNullOrWhiteSpace(x.Value))).ToString();
        RaisePropertyChangedExplicit("Count");
    }

    public override void CleanUp()
    {
        this.sourceCollection1.CollectionChanged -= SourceCollection_CollectionChanged;
        this.sourceCollection2.CollectionChanged -= SourceCollection_CollectionChanged;

        base.CleanUp();
    }
}
