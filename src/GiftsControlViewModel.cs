/*
 * Shows the device's gift list in the UI by wrapping each CommandResult in the shared settings
 * list as a GiftViewModel. Clicking an item runs that item's action and then removes the model
 * from the same settings list. When the list becomes empty, the gifts panel is hidden.
 */
using System;
using System.Windows.Input;
using Ixrelio.Common.Model;
using Jaldenex;

class GiftListViewModel : ViewModelBase
{

    private readonly ModelToViewModelCollection<CommandResult, GiftViewModel> _gifts;
    public ModelToViewModelCollection<CommandResult,GiftViewModel> Gifts { get { return _gifts; } }

    public GiftListViewModel()
    {
        // Built over the settings list itself, and the factory makes one GiftViewModel per
        // CommandResult.
        _gifts = new ModelToViewModelCollection<CommandResult, GiftViewModel>(AppBootstrap.SettingsRoot.Device.Gifts,
            model => new GiftViewModel(model));
    }
}

class GiftViewModel : ModelViewModelBase<CommandResult>
{
    public ICommand ClickCommand { get { return GetCommand(Click, "ClickCommand"); } }

    public GiftViewModel(CommandResult model) : base(model)
    {
    }

    public string Message
    {
        get { return Model.Message; }
    }

    public ActionKind Action
    {
        get { return Model.Action; }
    }
    public bool IsNew
    {
        // IsNew reads and writes Model.Succeeded, but it raises a change notification only under
        // the name "IsNew".
        get { return Model.Succeeded; }
        set
        {
            Model.Succeeded = value;
            RaisePropertyChanged("IsNew");
        }
    }
    
    private void Click()
    {
        switch (Model.Action)
        {
            // Both action cases jump to ActionKind.None, so after acting every handled gift is
            // removed from the list.
            case ActionKind.OpenChangeLog:
                AppBootstrap.BrowserTransport.NavigateToChangeLog = true;
                MainWorkspace.Instance.IsHelpPanelVisible = true;
                goto case ActionKind.None;
            case ActionKind.OpenExternalUrl:
                // Needs at least two entries in Parameters, which are passed positionally to
                // Try.StartProcess.
                Try.StartProcess(Model.Parameters[0], Model.Parameters[1]);
                goto case ActionKind.None;
            case ActionKind.None:
                AppBootstrap.SettingsRoot.Device.Gifts.Remove(Model);
                // Once the last gift is removed, the panel is hidden so that an empty panel is
                // never left showing.
                if (AppBootstrap.SettingsRoot.Device.Gifts.Count == 0)
                {
                    MainWorkspace.Instance.IsGiftsPanelVisible = false;
                }
                break;
            default:
                // Any other ActionKind throws before removal, so that gift stays in the list.
                throw new ArgumentOutOfRangeException("GiftAction");
        }
    }
}
