/*
 * Builds the events panel's data: one EventItemViewModel per saved event, kept in step with the
 * settings document's list and shown through a view sorted by due time.
 */
using Jaldenex;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

internal class EventsViewModel : ViewModelBase
{
    private readonly ScriptDocument document;
    private readonly ModelToViewModelCollection<ScheduleParser, EventItemViewModel> events;
    private readonly ICollectionView eventsView;

    public ModelToViewModelCollection<ScheduleParser, EventItemViewModel> Events
    {
        get
        {
            return events;
        }
    }

    public ICollectionView EventsView
    {
        get
        {
            return eventsView;
        }
    }

    public EventsViewModel()
    {
        document = AppBootstrap.SettingsRoot.Data;
        // CreateEventItem is handed to the wrapper as the way to make a row from a model in the
        // source list.
        events = new ModelToViewModelCollection<ScheduleParser, EventItemViewModel>(document.Events, CreateEventItem);
        // When the saved list is replaced, the panel follows the new one.
        document.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == "Events")
                events.ReplaceSourceCollection(document.Events);
        };

        eventsView = CollectionViewSource.GetDefaultView(Events);
        // The sort path reaches through each row's Model to ResultDate, so the soonest event is
        // listed first.
        EventsView.SortDescriptions.Add(new SortDescription("Model.ResultDate", ListSortDirection.Ascending));
    }

    private static EventItemViewModel CreateEventItem(ScheduleParser model)
    {
        return new EventItemViewModel(model);
    }
}
