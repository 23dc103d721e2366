using System.Windows;
using Ixrelio.Common.Enums;

/// <summary>
/// A data template for the editor row of one action type; CommandTemplateSelector picks it by
/// TemplateActionType.
/// </summary>
class ActionDataTemplate : DataTemplate
{
	public ActionType TemplateActionType { get; set; }
}
