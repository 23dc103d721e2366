/*
 * Chooses the data template for an action item by matching its type against the templates listed
 * in DataTemplates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// XAML child elements of this selector fill DataTemplates.
/// </summary>
[System.Windows.Markup.ContentProperty("DataTemplates")]
class CommandTemplateSelector : DataTemplateSelector
{
	private ObservableCollection<ActionDataTemplate> dataTemplates = new ObservableCollection<ActionDataTemplate>();

	public ObservableCollection<ActionDataTemplate> DataTemplates
	{
		get => dataTemplates;
		set => dataTemplates = value;
	}

	public override DataTemplate SelectTemplate(object item, DependencyObject container)
	{
		var action = (ActionItemViewModel)item;
		if (action == null)
		{
			return null;
		}

		try
		{
			// Zero or several matches make Single throw; that is logged and null returned.
			return DataTemplates.Single(t => t.TemplateActionType == action.Type);
		}
		catch (Exception e)
		{
			AppBootstrap.Logger.Log(e, LogLevel.Normal);
		}

		return null;
	}
}
