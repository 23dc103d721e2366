/*
 * Shows a ServiceGroup as a line of coloured runs, rebuilt whenever ServiceDescription gets a
 * different group.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

public class ServiceDescriptionView : TextBlock
{
	public ServiceGroup ServiceDescription {
		get => (ServiceGroup) GetValue(ServiceDescriptionProperty);
		set => SetValue(ServiceDescriptionProperty, value);
	}

	private static void OnServiceDescriptionChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
	{
		// The same reference, a non-group or a null value returns before Clear, so the old runs
		// stay shown.
		if (args.NewValue == args.OldValue)
			return;

		if (!(args.NewValue is ServiceGroup group))
			return;

		if (!(target is ServiceDescriptionView tb))
			return;

		tb.Inlines.Clear();

		if (group.Items == null)
			return;

		foreach (var item in group.Items) {
			// Text starting with an underscore is taken as a resource key and looked up; each run
			// is followed by three spaces and uses the item's colour.
			var text = item.Text.StartsWith("_")
				           ? ResourceExtensions.GetResource(item.Text)
				           : item.Text;
			tb.Inlines.Add(new Run(text + "   ") { Foreground = item.Color });
		}
	}

	public static readonly DependencyProperty ServiceDescriptionProperty =
		DependencyProperty.Register(nameof(ServiceDescription),
		                            typeof(ServiceGroup),
		                            typeof(ServiceDescriptionView),
		                            new PropertyMetadata(OnServiceDescriptionChanged)
		                           );
}
