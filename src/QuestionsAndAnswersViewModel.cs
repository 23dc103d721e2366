/*
 * Keeps Count equal to the number of questions plus the number of answers. One handler is attached
 * to both collections and recounts after any change in either. SetSources moves the subscriptions
 * to a new pair and recounts, and CleanUp detaches the handler from whichever pair is current.
 */
using Ixrelio.Common.Model;
using Jaldenex;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

internal class QuestionsAndAnswersViewModel : NamedCountViewModel
{
    ObservableCollection<Question> sourceCollection1;
    ObservableCollection<Answer> sourceCollection2;

    public QuestionsAndAnswersViewModel(string nameCode, ObservableCollection<Question> collection1, ObservableCollection<Answer> collection2) 
        : base(nameCode)
    {
        this.sourceCollection1 = collection1;
        this.sourceCollection2 = collection2;

        this.sourceCollection1.CollectionChanged += SourceCollection_CollectionChanged;
        this.sourceCollection2.CollectionChanged += SourceCollection_CollectionChanged;

        // The constructor sets the first value without raising a change, for example 4 questions
        // and 2 answers give "6".
        this.Count = (this.sourceCollection1.Count + this.sourceCollection2.Count).ToString();
    }

    public void SetSources(ObservableCollection<Question> newCollection1, ObservableCollection<Answer> newCollection2)
    {
        this.sourceCollection1.CollectionChanged -= SourceCollection_CollectionChanged;
        this.sourceCollection2.CollectionChanged -= SourceCollection_CollectionChanged;

        this.sourceCollection1 = newCollection1;
        this.sourceCollection2 = newCollection2;

        this.sourceCollection1.CollectionChanged += SourceCollection_CollectionChanged;
        this.sourceCollection2.CollectionChanged += SourceCollection_CollectionChanged;

        // The handler ignores its arguments, so nulls are enough to recount and announce the new
        // pair.
        SourceCollection_CollectionChanged(null, null);
    }

    private void SourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        this.Count = (this.sourceCollection1.Count + this.sourceCollection2.Count).ToString();
        // Count has a protected setter that raises nothing, so each change is announced here by
        // name.
        RaisePropertyChangedExplicit("Count");
    }

    public override void CleanUp()
    {
        this.sourceCollection1.CollectionChanged -= SourceCollection_CollectionChanged;
        this.sourceCollection2.CollectionChanged -= SourceCollection_CollectionChanged;

        base.CleanUp();
    }
}
