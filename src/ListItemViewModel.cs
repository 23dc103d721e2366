/*
 * Wraps one list item model for a WPF list, exposing its text, position and state as bindable
 * properties and deriving display values from them. Editing Value normalizes the text, may reset
 * the state, runs the owner's duplicate and error check and then rebuilds the word variation
 * texts. Order and State each drive several computed properties, so their setters notify all the
 * dependents together. Enter, remove, drag and duplicate check behavior all come from delegates
 * passed in by the owner, so the item itself never touches the list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jaldenex;
using Jaldenex.WPF.Controls;
using System.Windows.Input;
using Jaldenex.WPF;
using Ixrelio.Common.Model.Interface;

class ListItemViewModel : ModelViewModelBase<ItemModel>, IOrderable
{
    /// <summary>
    /// Filled only by UpdateVariations, which raises the change notices for the two derived texts
    /// once all three fields are set.
    /// </summary>
    private string[] variations_;
    private string variationsCountText_;
    private string variationsText_;
    FocusType focus_;

    readonly ICommand enterPressedCommand_;
    readonly Action<ListItemViewModel> checkDuplicatesAndErrors_;
    readonly Action<FrameworkElement, DragEventArgs> dragItem_;
    readonly Action<FrameworkElement, GiveFeedbackEventArgs> giveFeedback_;
    readonly Action<FrameworkElement, MouseButtonEventArgs> startDragDrop_;
    readonly ICommand removeCommand_;

    #region Properties

    public string Value
    {
        get { return Model.Value; }
        set
        {
            Model.Value = value;

            //Reset the beginning number if present
            if (Model.Value.StartsWith(". "))
                Model.Value = Model.Value.Substring(2);

            //If it was an error or duplicate before and now it has value, reset to successful state
            if (State != ItemState.Success && Model.Value.NotVoid())
                State = ItemState.Success;

            // The state reset above runs before this callback, so any state the callback assigns
            // is not overwritten by this setter.
            CheckDuplicatesAndErrors(this);

            RaisePropertyChanged("Value");
            UpdateVariations();
        }
    }

    public string[] Variations
    {
        get { return variations_; }
        private set
        {
            variations_ = value;
        }
    }

    public string VariationsCountText
    {
        get { return variationsCountText_; }
        private set
        {
            variationsCountText_ = value;
        }
    }

    public string VariationsText
    {
        get { return variationsText_; }
        private set
        {
            variationsText_ = value;
        }
    }

    public int Order
    {
        get { return Model.Order; }
        set
        {
            Model.Order = value;

            // Foreground and Number are both computed from Model.Order, so they must be refreshed
            // with it.
            RaisePropertyChanged("Order", "Foreground", "Number");
        }
    }

    public int Number
    {
        // One-based for display: order 0 shows as 1.
        get { return Model.Order + 1; }
    }

    public SolidColorBrush Foreground
    {
        get
        {
            int order = Model.Order;
            // Orders outside 0 to 9 share the last brush: order 12 or -1 both become 9, giving
            // "br_Text_9", while order 3 gives "br_Text_3".
            order = order < 0 || order > 9 ? 9 : order;
            return ResourceExtensions.GetResource<SolidColorBrush>("br_Text_" + order);
        }
    }

    public ItemState State
    {
        get { return Model.State; }
        set
        {
            Model.State = value;
            // Every property below that switches on State is listed here, so adding one means
            // adding its name.
            RaisePropertyChanged("State", "StateIcon", "StateBrush", "StateTooltip", "RemoveVisibility");
        }
    }

    public Geometry StateIcon
    {
        get
        {
            switch (State)
            {
                case ItemState.Sayed:
                    return ResourceExtensions.GetResource<Geometry>("svg_Ear");
                case ItemState.Success:
                    return ResourceExtensions.GetResource<Geometry>("svg_Check");
                case ItemState.Info:
                    return ResourceExtensions.GetResource<Geometry>("svg_CircledInfo");
                case ItemState.Duplicate:
                case ItemState.Error:
                    // Duplicate and Error share one icon; states without a case, such as New, fall
                    // to the default icon.
                    return ResourceExtensions.GetResource<Geometry>("svg_CircledNO");
                default:
                    return ResourceExtensions.GetResource<Geometry>("svg_Add");
            }
        }
    }

    public SolidColorBrush StateBrush
    {
        get
        {
            switch (State)
            {
                case ItemState.Sayed:
                    return ResourceExtensions.GetResource<SolidColorBrush>("br_LogoGreen");
                case ItemState.Duplicate:
                case ItemState.Error:
                    return ResourceExtensions.GetResource<SolidColorBrush>("br_LogoRed");
                case ItemState.New:
                case ItemState.Info:
                    return ResourceExtensions.GetResource<SolidColorBrush>("br_LogoBlue");
                default:
                    return ResourceExtensions.GetResource<SolidColorBrush>("br_LogoGreen");
            }
        }
    }

    public string StateTooltip
    {
        get
        {
            switch (State)
            {
                case ItemState.Duplicate:
                    // Only Duplicate prefixes the localized label to Model.Reason; Info and Error
                    // show the reason alone.
                    return ResourceExtensions.GetResource("_Duplicate") + ": " + Model.Reason;
                case ItemState.Sayed:
                    return ResourceExtensions.GetResource("_RecentlySaid");
                case ItemState.New:
                    return ResourceExtensions.GetResource("_New");
                case ItemState.Info:
                case ItemState.Error:
                    return Model.Reason;
                default:
                    // States without a case, such as Success or Default, give no tooltip.
                    return null;
            }
        }
    }

    public Visibility RemoveVisibility
    {
        get { return (State != ItemState.Default).ToVisibility(); }
    }
    #endregion
    public ListItemViewModel(ItemModel model, Action<ListItemViewModel> deleteItemAction, Action<ListItemViewModel> enterPressedAction,
        Action<ListItemViewModel> checkDuplicatesAndErrorsAction, Action<FrameworkElement, DragEventArgs> dragItemAction)
        : base(model)
    {
        // Both commands take the item itself as parameter, so the owner's actions know which entry
        // to act on.
        enterPressedCommand_ = new RelayCommand<ListItemViewModel>(enterPressedAction);
        removeCommand_ = new RelayCommand<ListItemViewModel>(deleteItemAction);

        // Drag feedback and mouse-down use the shared handlers, while the drop handling comes from
        // the owner.
        giveFeedback_ = DragDropHandlers.GiveFeedbackAction;
        startDragDrop_ = DragDropHandlers.MouseDownAction;
        dragItem_ = dragItemAction;
        checkDuplicatesAndErrors_ = checkDuplicatesAndErrorsAction;
        // Run once here so the variation texts exist before the first binding reads them.
        UpdateVariations();
    }

    #region Methods

    public FocusType IsFocused
    {
        get { return focus_; }
        set
        {
            // Passing through None with its own notice makes the view see a change even when the
            // same focus value is assigned twice.
            focus_ = FocusType.None;
            RaisePropertyChanged("IsFocused");

            focus_ = value;
            RaisePropertyChanged("IsFocused");
        }
    }

    public ICommand EnterPressedCommand
    {
        get { return enterPressedCommand_; }
    }

    public Action<ListItemViewModel> CheckDuplicatesAndErrors
    {
        get { return checkDuplicatesAndErrors_; }
    }

    public Action<FrameworkElement, DragEventArgs> DragItem
    {
        get { return dragItem_; }
    }

    public Action<FrameworkElement, GiveFeedbackEventArgs> GiveFeedback
    {
        get { return giveFeedback_; }
    }

    public Action<FrameworkElement, MouseButtonEventArgs> StartDragDrop
    {
        get { return startDragDrop_; }
    }

    public ICommand RemoveCommand
    {
        get { return removeCommand_; }
    }

    private void UpdateVariations()
    {
        try
        {
            Variations = WordVariationStore.ExpandWordVariations(Value.ToLower()).ToArray();
            // A single variation gives no count; three give "x3".
            VariationsCountText = Variations.Length < 2
                ? null
                : "x" + Variations.Length;
            VariationsText = Variations.Length < 2
                ? null
                : Variations.Skip(1).Take(40).Aggregate((a, b) => a + Environment.NewLine + b);

            // The ellipsis is added only above 50, so with 45 variations all 44 shown lines appear
            // with no "...".
            if (Variations.Length > 50)
                VariationsText += "...";

            RaisePropertyChanged("VariationsCountText", "VariationsText");
        }
        catch
        { }
    }

    #endregion
}
