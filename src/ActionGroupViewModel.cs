using System;
using System.Windows.Input;
using System.Windows.Media;
using Jaldenex;

/// <summary>
/// The action wiki shown beside the action palette: the help entries of one action type, with a
/// command that closes it.
/// </summary>
class ActionGroupViewModel : ViewModelBase
{
    private readonly ActionTypeViewModel action;

    public ActionGroupViewModel(ActionTypeViewModel action, Action closeAction)
    {
        this.action = action;
        Items = CommandCatalog.CommandsByType.TryGetValue(action.Value, out var items) ? items : new ActionItem[0];
        CloseCommand = new RelayCommand(closeAction);
    }

    public string Name => action.Name;

    public Geometry Icon => action.Icon;

    public SolidColorBrush Color => action.Color;

    public ActionItem[] Items { get; }

    public ICommand CloseCommand { get; }
}
