using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Child elements in XAML fill DataTemplates.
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

	/// <summary>
	/// Picks the template whose action type equals the item's Type. Exactly one template must
	/// match.
	/// </summary>
	public override DataTemplate SelectTemplate(object item, DependencyObject container)
	{
		var iSetting = (ActionItemViewModel)item;
		if (iSetting == null)
		{
			return null;
		}

		try
		{
			// Single throws on zero or several matches. The error is reported and null is
			// returned, so the default template is used.
			var template = DataTemplates.Single(t => t.TemplateActionType == iSetting.Type);
			return template;
		}
		catch (Exception e)
		{
			AppBootstrap.HttpService.Log(e, LogLevel.Normal);
		}

		return null;
	}
}
