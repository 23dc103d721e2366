/*
 * Keeps a table of icon resource key, category and default parameter strings for each action type,
 * and builds on it the extension methods the UI uses to show actions: localized one-line text,
 * category brush, icon and indent. ToDisplayText is the entry point for text. It runs the per-type
 * switch in ActionParameters, which turns a parameter string array into readable text through
 * resource lookups and the EnumLabel and HasParameter helpers. The table is shared static state:
 * ApplyDefaultParameters overwrites its default arrays and GetDefaultParameters hands out copies
 * of them. AdjustIndent carries one running margin through a list of actions, in order, to nest
 * condition blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Newtonsoft.Json;

public static class ActionDefinitions
{
    #region Fields, Properties

    /// <summary>
    /// Horizontal step, in the same units as the margin passed to AdjustIndent, added for each open
    /// condition block and removed at its end.
    /// </summary>
    public const double IndentWidth = 20d;

    /// <summary>
    /// Each type that is looked up must have an entry here, or every lookup below throws
    /// KeyNotFoundException. The positions in each default array match the indexes ActionParameters
    /// reads: MouseMove has four (x, y, move type, translation). The ScheduleEvent default time is
    /// read from the clock once, when the class is first initialized, not each time defaults are
    /// requested.
    /// </summary>
    private static readonly Dictionary<ActionType, ActionDefinition> _actionDefinitions = new Dictionary<ActionType, ActionDefinition>()
    {
        { ActionType.Open, new ActionDefinition("svg_Apps", ActionCategory.Common, "calc.exe", "") },
        { ActionType.CloseProcess, new ActionDefinition("svg_Close", ActionCategory.Common, "chrome.exe", "0") },
        { ActionType.Keyboard, new ActionDefinition("svg_KeyboardKey", ActionCategory.Common, "", "0") },
        { ActionType.MouseMove, new ActionDefinition("svg_MouseMove", ActionCategory.Common, "0", "0", "0", "0") },
        { ActionType.Say, new ActionDefinition("svg_Audio", ActionCategory.Common, "", "True") },
        { ActionType.TextInput, new ActionDefinition("svg_TypeText", ActionCategory.Common, "", "0") },
        { ActionType.Play, new ActionDefinition("svg_Play", ActionCategory.Common, "", "True") },
        { ActionType.OpenWebsite, new ActionDefinition("svg_External", ActionCategory.WebPage, "https://") },
        { ActionType.JavaScript, new ActionDefinition("svg_JS", ActionCategory.WebPage, "script") },
        { ActionType.Pause, new ActionDefinition("svg_Pause", ActionCategory.Common, "100", "0") },
        { ActionType.ProcessActive, new ActionDefinition("svg_If", ActionCategory.Condition, "chrome.exe") },
        { ActionType.ProcessOpen, new ActionDefinition("svg_If", ActionCategory.Condition, "chrome.exe") },
        { ActionType.WebsiteOpen, new ActionDefinition("svg_If", ActionCategory.Condition, "vk.com/") },
        { ActionType.Button, new ActionDefinition("svg_Mouse", ActionCategory.Common, "0", "0") },
        { ActionType.HttpWebRequest, new ActionDefinition("svg_Web", ActionCategory.Common, "1", "https://", "") },
        { ActionType.VariableSsign, new ActionDefinition("svg_Brackets", ActionCategory.Common, "", "", "0", "") },
        { ActionType.VariableCondition, new ActionDefinition("svg_If", ActionCategory.Condition, "", "1", "") },
        { ActionType.WebsiteNavValue, new ActionDefinition("svg_If", ActionCategory.Condition, ".cssSelector") },
        { ActionType.ProcessSwitch, new ActionDefinition("svg_Windows", ActionCategory.Common, "chrome.exe", "0") },
        { ActionType.WebpageFocus, new ActionDefinition("svg_Focus", ActionCategory.WebPage, ".cssSelector") },
        { ActionType.WebpageMouseLeft, new ActionDefinition("svg_Click", ActionCategory.WebPage, ".cssSelector") },
        { ActionType.WebpageGetText, new ActionDefinition("svg_GetText", ActionCategory.WebPage, ".cssSelector", "") },
        { ActionType.WebpageNavigate, new ActionDefinition("svg_Navigation",ActionCategory.WebPage, ".cssSelector", "0", "0") },
        { ActionType.WebpageNavigationMouseLeftClick, new ActionDefinition("svg_NavClick", ActionCategory.WebPage, ".cssSelector") },
        { ActionType.PopupOpen, new ActionDefinition("svg_PopupOpen",ActionCategory.WebPage, "https://", ".cssSelector") },
        { ActionType.WebpageMouseMoveOn, new ActionDefinition("svg_MouseMoveOn", ActionCategory.Common, "", "") },
        { ActionType.ElseCondition, new ActionDefinition("svg_Else", ActionCategory.Condition, "") },
        { ActionType.EndConditionBlock, new ActionDefinition("svg_EndBlock",ActionCategory.Condition, "") },
        { ActionType.Comment, new ActionDefinition("svg_Comment", ActionCategory.Common, "") },
        { ActionType.MouseScroll, new ActionDefinition("svg_Scroll", ActionCategory.Common, "0", "-1") },
        { ActionType.TogglePackActivity, new ActionDefinition("svg_Toggle", ActionCategory.Common, "", "0") },
        { ActionType.RandomActionBlock, new ActionDefinition("svg_RandBracket", ActionCategory.Condition, "") },
        { ActionType.Loop, new ActionDefinition("svg_LoopBracket", ActionCategory.Condition, "2") },
        { ActionType.JetAim, new ActionDefinition("svg_Aim", ActionCategory.Common, "") },
        { ActionType.BatchScriptExecute, new ActionDefinition("svg_Terminal", ActionCategory.Common, "") },
        { ActionType.Break, new ActionDefinition("svg_Stop", ActionCategory.Condition, "") },
        { ActionType.WaitNextPhrase, new ActionDefinition("svg_PlayPause", ActionCategory.Common, "", "") },
        { ActionType.ScheduleEvent, new ActionDefinition("svg_Schedule", ActionCategory.Common, "0", DateTime.Now.ToShortTimeString()) },
        { ActionType.Notify, new ActionDefinition("svg_Notify", ActionCategory.Common, "0", "",  "3") },
        { ActionType.VoiceCommand, new ActionDefinition("svg_Upload", ActionCategory.Common, "") },
        { ActionType.UrlSelectorText, new ActionDefinition("svg_ExternalLink", ActionCategory.WebPage, "1", "https://", "", "") },
        { ActionType.While, new ActionDefinition("svg_LoopBracket", ActionCategory.Condition, "", "1", "") }
    };

    /// <summary>
    /// Mutable record of one type's icon key, category and default parameters; DefaultParameters
    /// has a setter so ApplyDefaultParameters can replace it.
    /// </summary>
    private class ActionDefinition
    {
        public string Icon { get; set; }
        public string[] DefaultParameters { get; set; }
        public ActionCategory Category { get; set; }
        /// <summary>
        /// The params array becomes the default list as given; a call with no trailing strings
        /// yields an empty array.
        /// </summary>
        public ActionDefinition(string icon, ActionCategory group, params string[] def)
        {
            Icon = icon;
            DefaultParameters = def;
            Category = group;
        }
    }

    /// <summary>
    /// Drives colour, indentation and the Is...Action checks; Condition covers both branching
    /// actions and block markers such as ElseCondition, EndConditionBlock, Loop and Break.
    /// </summary>
    enum ActionCategory
    {
        Common,
        Condition,
        WebPage
    }
    #endregion

    /// <summary>
    /// Builds the display text for one action by switching on its type and joining resource strings
    /// with raw parameters. Most cases index p directly, so an array shorter than the case expects
    /// throws IndexOutOfRangeException; only values guarded by HasParameter or a Length check are
    /// optional. An unlisted type throws ArgumentOutOfRangeException, and ToDisplayText catches
    /// both.
    /// </summary>
    private static string ActionParameters(CommandAction action)
    {
        var p = action.Parameters;
        var sb = new StringBuilder();
        switch (action.Type)
        {
            case ActionType.Open:
                sb.AppendAll(ResourceExtensions.GetResource("_Open"), " ", p[0]);
                // The parameters suffix appears only when a non-blank second parameter exists.
                if (p.HasParameter(1))
                    sb.AppendAll(" ", ResourceExtensions.GetResource("_WithParameters"), " ", p[1]);
                break;
            case ActionType.CloseProcess:
                sb.AppendAll(p.EnumLabel<CloseAppBehaviour>(1), " ", p[0]);
                break;
            case ActionType.Keyboard:
                sb.AppendAll(p.EnumLabel<ButtonAction>(1), " ", p[0]);
                break;
            case ActionType.MouseMove:
                // p[2] selects the move type. For p = {"10","20","0",...} the text is the label of
                // MouseMoveType's first declared member followed by " (10,20)".
                var moveType = p[2].ParseInt();
                sb.AppendAll(moveType.EnumLabel<MouseMoveType>(), " (", p[0], ",", p[1], ")");

                // The translation suffix applies only to absolute moves, and only when p[3] is
                // non-blank.
                if (moveType == (int)MouseMoveType.Absolute)
                    if (p.HasParameter(3)) sb.AppendAll(ResourceExtensions.GetResource("_In"), " ", p[3].EnumLabel<MouseMoveTranslation>());
                break;
            case ActionType.Say:
                sb.AppendAll(ResourceExtensions.GetResource("_Say"), " ", p[0]);
                break;
            case ActionType.TextInput:
                sb.AppendAll(p.EnumLabel<TextPasteMode>(1), " ", p[0]);
                break;
            case ActionType.Play:
                sb.AppendAll(ResourceExtensions.GetResource("_Play"), " ", p[0]);
                break;
            case ActionType.OpenWebsite:
                sb.AppendAll(ResourceExtensions.GetResource("_Open"), " ", p[0]);
                break;
            case ActionType.JavaScript:
                sb.AppendAll(ResourceExtensions.GetResource("_Execute"), " ", p[0]);
                break;
            case ActionType.Pause:
                // A missing or blank second parameter is read as 0, the first PauseType member.
                // The duration p[0] is printed only for the Milliseconds type.
                var pauses = action.Parameters.HasParameter(1) ? action.Parameters[1].ParseInt() : 0;
                sb.Append(pauses.EnumLabel<PauseType>());
                if (pauses == (int)PauseType.Milliseconds) sb.AppendAll(" ", p[0], " ", ResourceExtensions.GetResource("_Ms"));
                break;
            case ActionType.ProcessActive:
                sb.AppendAll(ResourceExtensions.GetResource("_IfProcessActive"), " ", p[0]);
                break;
            case ActionType.ProcessOpen:
                sb.AppendAll(ResourceExtensions.GetResource("_IfProcessOpen"), " ", p[0]);
                break;
            case ActionType.WebsiteOpen:
                sb.AppendAll(ResourceExtensions.GetResource("_IfWebsiteOpen"), " ", p[0]);
                break;
            case ActionType.Button:
                // Both labels come from field positions: p[1] in ButtonAction and p[0] in the WPF
                // MouseButton enum.
                sb.AppendAll(p.EnumLabel<ButtonAction>(1), " ", p.EnumLabel<System.Windows.Input.MouseButton>(0));
                break;
            case ActionType.HttpWebRequest:
                // A non-blank p[2] is printed first in braces, so p = {"1","url","res"} gives
                // "{res} " followed by the method label, the request word and "url".
                if (p.HasParameter(2)) sb.AppendAll("{", p[2], "} ");
                sb.AppendAll(p.EnumLabel<HttpWebRequestMethod>(0), " ", ResourceExtensions.GetResource("_HttpWebRequest"), " ", p[1]);
                break;
            case ActionType.VariableSsign:
                sb.AppendAll(ResourceExtensions.GetResource("_SetVariable"), " ", p[0], " ", ResourceExtensions.GetResource("_Value"), " ", p[1]);
                // p[2], parsed as an int, indexes ActionItemViewModel.ArithmeticOperations. Once
                // p[2] is present, p[3] must exist too, since it is read without a guard.
                if (p.HasParameter(2))
                    sb.AppendAll(ActionItemViewModel.ArithmeticOperations[p[2].ParseInt()], " ", p[3]);
                break;
            case ActionType.VariableCondition:
                sb.AppendAll(ResourceExtensions.GetResource("_IfVariableValue"), " ", p[0], " ", p.EnumLabel<VariableOperator>(1), " ", p[2]);
                break;
            case ActionType.WebsiteNavValue:
                sb.AppendAll(ResourceExtensions.GetResource("_IfWebsiteNavValue"), " ", p[0]);
                break;
            case ActionType.ProcessSwitch:
                sb.AppendAll(p.EnumLabel<ShowWindowCommandType>(1), " ", p[0]);
                if (p.HasParameter(2)) sb.AppendAll(" -> ", p[2]);
                break;
            case ActionType.WebpageFocus:
                sb.AppendAll(ResourceExtensions.GetResource("_Focus"), " ", p[0]);
                break;
            case ActionType.WebpageMouseLeft:
                sb.AppendAll(ResourceExtensions.GetResource("_Click"), " ", p[0]);
                break;
            case ActionType.WebpageGetText:
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_WebPageGetText"), " ", p[0], " ", Variable.EnBracket(p[1]));
                break;
            case ActionType.WebpageNavigate:
                sb.AppendAll(ResourceExtensions.GetResource("_Navigate"), " ", p[0], " ", p.EnumLabel<WebPageNavigateAction>(1), " ", p[2]);
                break;
            case ActionType.WebpageNavigationMouseLeftClick:
                sb.AppendAll(ResourceExtensions.GetResource("_NavClick"), " ", p[0]);
                break;
            case ActionType.PopupOpen:
                sb.AppendAll(ResourceExtensions.GetResource("_OpenPopup"), " ", p[0], " ", p[1]);
                break;
            case ActionType.WebpageMouseMoveOn:
                // A blank p[0] is dropped together with its trailing space, leaving only p[1].
                sb.AppendAll(ResourceExtensions.GetResource("_MouseMoveOn"), " ", string.IsNullOrWhiteSpace(p[0]) ? "" : p[0] + " ", p[1]);
                break;
            case ActionType.ElseCondition:
                sb.Append(ResourceExtensions.GetResource("_ActionType_Else"));
                break;
            case ActionType.EndConditionBlock:
                sb.Append(ResourceExtensions.GetResource("_ActionType_EndBlock"));
                break;
            case ActionType.Comment:
                // The comment text follows "//" directly, with no space added.
                sb.AppendAll("//", p[0]);
                break;
            case ActionType.MouseScroll:
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_MouseScroll"), " ", p.EnumLabel<MouseScrollType>(0), " ", ResourceExtensions.GetResource("_CommandAction_Label_MouseScroll"), " ", p[1]);
                break;
            case ActionType.TogglePackActivity:
                // A blank target in p[0] is shown as the localized word for everything.
                sb.AppendAll(p.EnumLabel<StateSwitchingAction>(1), " ", ResourceExtensions.GetResource("_CommandAction_Label_TogglePackActivity"), " ", string.IsNullOrWhiteSpace(p[0]) ? ResourceExtensions.GetResource("_Everything") : p[0]);
                break;
            case ActionType.RandomActionBlock:
                sb.Append(ResourceExtensions.GetResource("_ActionType_RandomActionBlock"));
                break;
            case ActionType.Loop:
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_Loop"), " ", p[0], " ", ResourceExtensions.GetResource("_Times"));
                break;
            case ActionType.JetAim:
                sb.Append(ResourceExtensions.GetResource("_ActionType_JetAim"));
                break;
            case ActionType.BatchScriptExecute:
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_BatchScript"), " ", p[0]);
                break;
            case ActionType.Break:
                sb.Append(ResourceExtensions.GetResource("_ActionType_Break"));
                break;
            case ActionType.WaitNextPhrase:
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_WaitNextPhrase"), " {", p[0], "} ");
                // The wait time is shown only when a second parameter exists and is neither blank
                // nor the literal "0".
                if (p.Length > 1 && p[1] != "0" && !String.IsNullOrWhiteSpace(p[1])) sb.AppendAll(p[1], " ", ResourceExtensions.GetResource("_Ms"));
                break;
            case ActionType.ScheduleEvent:
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_ScheduleEvent"), " ", p.EnumLabel<ScheduleEventType>(0), " ", p[1]);
                break;
            case ActionType.Notify:
                // Only p[1] is shown; the other Notify parameters do not appear in the text.
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_Notify"), " ", p[1]);
                break;
            case ActionType.VoiceCommand:
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_VoiceCommand"), " ", p[0]);
                break;
            case ActionType.UrlSelectorText:
                // p[3] is printed first in braces, before the method label from p[0], p[1] and
                // p[2], so all four parameters must exist.
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_GetUrlSelectorText"), " {", p[3], "} ", p.EnumLabel<HttpWebRequestMethod>(0), " ", p[1], " ", p[2]);
                break;
            case ActionType.While:
                sb.AppendAll(ResourceExtensions.GetResource("_ActionType_While"), " ", p[0], " ", p.EnumLabel<VariableOperator>(1), " ", p[2]);
                break;
            default:
                throw new ArgumentOutOfRangeException("ActionType");
        }
        return sb.ToString();
    }
    /// <summary>
    /// Returns 0 for null, blank, non-numeric or out-of-range text, because TryParse leaves 0 in
    /// value on failure. The success flag is discarded, so "0" and "abc" give the same result.
    /// </summary>
    public static int ParseInt(this string text)
    {
        int value;
        int.TryParse(text, out value);
        return value;
    }
    public static bool HasParameter(this string[] parameters, int index)
    {
        // True only for an in-range index whose value is not null, empty or whitespace. A negative
        // index passes the first test and then throws on the array access.
        return index < parameters.Length && !string.IsNullOrWhiteSpace(parameters[index]);
    }
    public static string GetParameterOrNull(this string[] parameters, int index)
    {
        // Turns blank values into null, so callers test a single condition.
        if (!parameters.HasParameter(index)) return null;
        return parameters[index];
    }
    public static int GetIntParameter(this string[] parameters, int index)
    {
        // Missing or blank parameters count as 0, which EnumLabel maps to the enum's first
        // declared member.
        if (!parameters.HasParameter(index)) return 0;
        return parameters[index].ParseInt();
    }
    public static string EnumLabel<TEnum>(this string[] parameters, int index)
    {
        return parameters.GetIntParameter(index).EnumLabel<TEnum>();
    }
    public static string EnumLabel<TEnum>(this string text)
    {
        // Non-numeric text parses to 0, so it also yields the first member's label.
        return text.ParseInt().EnumLabel<TEnum>();
    }
    /// <summary>
    /// Maps an integer to the enum's index-th declared field by position, not by numeric value, and
    /// looks up resource "_&lt;Enum&gt;_&lt;Field&gt;". Enums with gaps or reordered members give
    /// the wrong label, and a negative or too-large index throws IndexOutOfRangeException.
    /// </summary>
    public static string EnumLabel<TEnum>(this int index)
    {
        Type enumType = typeof(TEnum);
        // Only static fields are requested, so the enum's instance value__ field is left out and
        // positions line up with the declared members.
        return ResourceExtensions.GetResource("_" + enumType.Name + "_" + enumType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)[index].Name);
    }
    public static bool IsConditionAction(this ActionType t)
    {
        // These three checks and GetIcon throw KeyNotFoundException for a type missing from the
        // table.
        return _actionDefinitions[t].Category == ActionCategory.Condition;
    }
    public static bool IsWebPageAction(this ActionType t)
    {
        return _actionDefinitions[t].Category == ActionCategory.WebPage;
    }
    public static bool IsCommonAction(this ActionType t)
    {
        return _actionDefinitions[t].Category == ActionCategory.Common;
    }
    public static StreamGeometry GetIcon(this ActionType t)
    {
        return ResourceExtensions.GetResource<StreamGeometry>(_actionDefinitions[t].Icon);
    }
    public static string[] GetDefaultParameters(this ActionType t)
    {
        // Returns a copy, so callers can edit the array without changing the shared default.
        return _actionDefinitions[t].DefaultParameters.ToArray();
    }
    public static string ToDisplayText(this CommandAction action)
    {
        try
        {
            return ActionParameters(action);
        }
        catch (Exception ex)
        {
            AppBootstrap.Logger.Log(ex + JsonConvert.SerializeObject(action), NotificationType.Error, LogLevel.Extended);
            return JsonConvert.SerializeObject(action);
        }
    }
    public static SolidColorBrush GetCategoryBrush(this ActionType t)
    {
        // Comment is checked first because it is in the Common category but gets its own brush.
        if (t == ActionType.Comment) return ResourceExtensions.GetResource<SolidColorBrush>("br_LogoGreen");
        switch (_actionDefinitions[t].Category)
        {
            case ActionCategory.Condition:
                return ResourceExtensions.GetResource<SolidColorBrush>("br_Currency");
            case ActionCategory.WebPage:
                return ResourceExtensions.GetResource<SolidColorBrush>("br_Reputation");
            case ActionCategory.Common:
            // Common and any other category fall through to the foreground brush.
            default:
                return ResourceExtensions.GetResource<SolidColorBrush>("br_Foreground");
        }
    }
    /// <summary>
    /// Replaces each listed type's defaults with that action's own parameter array, storing the
    /// reference rather than a copy. With duplicate types the last one wins, and a null sequence
    /// does nothing. Later GetDefaultParameters calls copy from these arrays.
    /// </summary>
    public static void ApplyDefaultParameters(IEnumerable<CommandAction> actions)
    {
        if (actions != null)
            foreach (var action in actions)
            {
                _actionDefinitions[action.Type].DefaultParameters = action.Parameters;
            }
    }
    /// <summary>
    /// Called in list order with one shared margin; it returns the indent for this action and
    /// updates margin for the actions after it. Starting at 0, an If action returns 0 and sets
    /// margin to 20. Its children then return 20, ElseCondition returns 0 without changing margin,
    /// and EndConditionBlock sets margin back to 0 and returns it.
    /// </summary>
    public static double AdjustIndent(this ActionType t, ref double margin)
    {
        if (t == ActionType.ElseCondition) return margin - IndentWidth;
        if (t == ActionType.EndConditionBlock)
        {
            margin = margin - IndentWidth;
            return margin;
        }
        // Break is a Condition action that opens no block, so it is excluded; Loop, While and
        // RandomActionBlock indent like an If.
        if (IsConditionAction(t) && t != ActionType.Break)
        {
            double previous = margin;
            margin = margin + IndentWidth;
            return previous;
        }
        return margin;
    }
}
