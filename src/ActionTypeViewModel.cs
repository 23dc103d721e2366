/*
 * Wraps one ActionType as a read-only item for binding, computing its icon, localized name,
 * category brush and hotkey text once in the constructor.
 */
using System.Windows.Media;
using Ixrelio.Common.Enums;
using Jaldenex;

class ActionTypeViewModel : ViewModelBase
{
    private readonly string _name;
    private readonly ActionType _value;
    private readonly Geometry _icon;
    private readonly SolidColorBrush _color;
    private readonly string _hotkey;
    public ActionTypeViewModel(ActionType type, int hotkeyNumber = 0)
    {
        _icon = type.GetIcon();
        _value = type;
        // The enum value is used as a field position, so the name matches only while values follow
        // declaration order.
        _name = ((int)type).EnumLabel<ActionType>();
        _color = type.GetCategoryBrush();
        // The default 0 gives "Ctrl+0"; a negative number leaves HotKey null.
        if (hotkeyNumber >= 0) _hotkey = "Ctrl+" + hotkeyNumber;
    }
    public string Name
    {
        get { return _name; }
    }
    public ActionType Value
    {
        get { return _value; }
    }
    public Geometry Icon
    {
        get { return _icon; }
    }
    public SolidColorBrush Color
    {
        get { return _color; }
    }
    public string HotKey
    {
        get { return _hotkey; }
    }
}
