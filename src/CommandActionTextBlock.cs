/*
 * Renders a list of CommandAction steps as one formatted TextBlock. Each step becomes a colored
 * icon followed by colored text runs built from its type and string parameters, with a gray comma
 * and line break between steps. Assigning either ActionsList or Actions clears the Inlines and
 * rebuilds them, so whichever property was set last decides the content. The rebuild loop passes
 * one running indent value through ActionDefinitions.AdjustIndent, so each step's icon margin can
 * depend on the steps before it. AddAction formats one step, and if formatting throws it replaces
 * that step's partial output with the step's ToString text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Jaldenex;

internal class CommandActionTextBlock : TextBlock
{
    #region Dependency Properties

    /// <summary>
    /// List-typed input. Assigning a different list instance triggers OnActionListInvalidated, but
    /// adding to or removing from the same instance does not re-render, because this class does not
    /// observe the list's contents.
    /// </summary>
    public List<CommandAction> ActionsList
    {
        get { return (List<CommandAction>)GetValue(ActionsListProperty); }
        set { SetValue(ActionsListProperty, value); }
    }

    public static readonly DependencyProperty ActionsListProperty = DependencyProperty.Register("ActionsList", typeof(List<CommandAction>), typeof(CommandActionTextBlock), new PropertyMetadata(OnActionListInvalidated));

    /// <summary>
    /// Rebuilds tb.Inlines from scratch. If the value is the same reference as before, is null or
    /// not a List, or the target is not a CommandActionTextBlock, the method returns before the
    /// inlines are touched and the previous content stays.
    /// </summary>
    private static void OnActionListInvalidated(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue == e.OldValue)
        { return; }

        var actionList = e.NewValue as List<CommandAction>;
        if (actionList == null)
        { return; }

        var tb = d as CommandActionTextBlock;
        if (tb == null)
        { return; }

        tb.Inlines.Clear();

        // Running indent state shared by every AdjustIndent call in this pass. It starts at 0 on
        // each rebuild, so the margin of step i can depend on the types of steps 0 to i-1 as well
        // as its own.
        double imageMargin = 0;
        for (int i = 0; i < actionList.Count; i++)
        {
            double margin = ActionDefinitions.AdjustIndent(actionList[i].Type, ref imageMargin);
            // The element's current FontSize sizes the icon, so a later FontSize change does not
            // resize existing icons until a collection is assigned again.
            AddAction(actionList[i], tb.Inlines, margin, tb.FontSize);
            // The separator goes between steps only: three steps yield two comma-and-newline runs
            // and none after the last.
            if (i < actionList.Count - 1)
            { tb.Inlines.Add(new Run("," + Environment.NewLine) { Foreground = TextGrayBrush }); }
        }
    }

    /// <summary>
    /// ObservableCollection-typed twin of ActionsList. Its callback runs the same rebuild and
    /// re-renders only when a different collection instance is assigned; CollectionChanged events
    /// are not handled here.
    /// </summary>
    public ObservableCollection<CommandAction> Actions
    {
        get { return (ObservableCollection<CommandAction>)GetValue(ActionsProperty); }
        set { SetValue(ActionsProperty, value); }
    }

    public static readonly DependencyProperty ActionsProperty = DependencyProperty.Register("Actions", typeof(ObservableCollection<CommandAction>), typeof(CommandActionTextBlock), new PropertyMetadata(OnActionsInvalidated));

    /// <summary>
    /// Same steps as OnActionListInvalidated, differing only in the collection type it casts to. A
    /// change to either formatting loop must be mirrored in the other to keep both properties
    /// rendering alike.
    /// </summary>
    private static void OnActionsInvalidated(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue == e.OldValue)
        { return; }

        var actionList = e.NewValue as ObservableCollection<CommandAction>;
        if (actionList == null)
        { return; }

        var tb = d as CommandActionTextBlock;
        if (tb == null)
        { return; }

        tb.Inlines.Clear();

        double imageMargin = 0;
        for (int i = 0; i < actionList.Count; i++)
        {
            double margin = ActionDefinitions.AdjustIndent(actionList[i].Type, ref imageMargin);
            AddAction(actionList[i], tb.Inlines, margin, tb.FontSize);
            if (i < actionList.Count - 1)
            { tb.Inlines.Add(new Run("," + Environment.NewLine) { Foreground = TextGrayBrush }); }
        }
    }

    #endregion

    /// <summary>
    /// Appends one step to inlines: an icon in the category brush, then text runs chosen by
    /// action.Type. The margin argument becomes the icon's left margin, which is how indentation
    /// shows.
    /// </summary>
    private static void AddAction(CommandAction action, InlineCollection inlines, double margin, double fontSize)
    {
        // The count is taken before anything is added, so the catch block can strip back exactly
        // this step's inlines and leave earlier steps intact.
        int firstInline = inlines.Count;
        try
        {
            // A square icon two units smaller than the font size, for example 10 by 10 at FontSize
            // 12. Bottom alignment with a -1 bottom margin drops it slightly relative to the text.
            var icon = new InlineUIContainer(new Path
            {
                Width = fontSize - 2,
                Height = fontSize - 2,
                Data = ActionDefinitions.GetIcon(action.Type),
                Fill = ActionDefinitions.GetCategoryBrush(action.Type),
                Stretch = Stretch.Uniform,
                Margin = new Thickness(margin, 0, 0, -1),
                VerticalAlignment = VerticalAlignment.Bottom
            });
            icon.BaselineAlignment = BaselineAlignment.Center;
            inlines.Add(icon);

            // Out-of-range indexes read as empty strings, so a missing trailing parameter gives
            // blank text instead of an exception. For example, getParameter(5) on a three-element
            // array returns "".
            Func<int, string> getParameter = index => action.Parameters.Length <= index ? "" : action.Parameters[index];
            // Every text run goes through this helper, which appends in call order, so the
            // sequence of add calls in each case is the left-to-right text.
            Action<string, Brush> add = (text, brush) => inlines.Add(new Run(text) { Foreground = brush });

            switch (action.Type)
            {
                case ActionType.OpenProcess:
                    add("\u00A0" + "_Open".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextNormalBrush);
                    // This checks for a non-blank second parameter, so the with-parameters phrase
                    // appears only when there is something after it.
                    if (action.Parameters.Length > 1 && !string.IsNullOrWhiteSpace(action.Parameters[1]))
                    {
                        add(" " + "_WithParameters".GetResource() + " ", TextGrayBrush);
                        add(getParameter(1), TextNormalBrush);
                    }
                    break;
                case ActionType.CloseProcess:
                    // Parameter 1 picks the close-behaviour label, which comes before the red
                    // process name from parameter 0.
                    add("\u00A0" + ActionDefinitions.EnumLabel<CloseAppBehaviour>(getParameter(1)) + " ", TextGrayBrush);
                    add(getParameter(0), TextRedBrush);
                    break;
                case ActionType.KeyboardKey:
                    add(" " + ActionDefinitions.EnumLabel<ButtonAction>(getParameter(1)) + " ", TextBlueBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.MouseMove:
                    add("\u00A0" + ActionDefinitions.EnumLabel<MouseMoveType>(getParameter(2)) + " ", TextGrayBrush);
                    // The coordinate group appears only when both parameter 0 and parameter 1 are
                    // non-blank; a single blank value suppresses the whole parenthesised pair.
                    if (!string.IsNullOrWhiteSpace(getParameter(0)) && !string.IsNullOrWhiteSpace(getParameter(1)))
                    {
                        add("(", TextGrayBrush);
                        add(getParameter(0), TextNormalBrush);
                        add(",", TextGrayBrush);
                        add(getParameter(1), TextNormalBrush);
                        add(")", TextGrayBrush);
                    }
                    int moveType;
                    // Parameter 2 must parse as an integer and parameter 3 must be non-blank;
                    // otherwise only the move-type label and any coordinates are shown.
                    if (int.TryParse(getParameter(2), out moveType) && !string.IsNullOrWhiteSpace(getParameter(3)))
                    {
                        if (moveType == (int)MouseMoveType.Path)
                        {
                            // InlineCollection.Add accepts a UIElement directly and wraps it, so
                            // this scribble icon sits inline at a fixed 14-unit size rather than
                            // the font-based size of the step icon.
                            inlines.Add(new Path
                            {
                                Width = 14,
                                Height = 14,
                                Data = "svg_Scribble".GetResource<Geometry>(),
                                Fill = ActionDefinitions.GetCategoryBrush(action.Type),
                                Stretch = Stretch.Uniform,
                                Margin = new Thickness(0, 0, 0, -2),
                                VerticalAlignment = VerticalAlignment.Bottom
                            });
                            // Counts the characters of parameter 3 contained in IxrelioConst.Coma,
                            // halves the count with integer division and adds 1. Four numbers
                            // joined by three such separators give 3 / 2 + 1 = 2 points.
                            int pointCount = getParameter(3).Count(ch => IxrelioConst.Coma.Contains(ch)) / 2 + 1;
                            add(pointCount.ToString(), TextNormalBrush);
                        }
                        // Type 0 also names the coordinate translation held in parameter 3; type
                        // 2 holds its point list there, and other move types omit it.
                        if (moveType == (int)MouseMoveType.Absolute)
                        {
                            add(" " + "_In".GetResource() + " ", TextGrayBrush);
                            add(ActionDefinitions.EnumLabel<MouseMoveTranslation>(getParameter(3)), TextBlueBrush);
                        }
                    }
                    break;
                case ActionType.SayText:
                    add("\u00A0" + "_Say".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextNormalBrush);
                    break;
                case ActionType.PasteText:
                    add(" " + ActionDefinitions.EnumLabel<TextPasteMode>(getParameter(1)) + " ", TextGrayBrush);
                    add(getParameter(0), TextNormalBrush);
                    break;
                case ActionType.PlaySound:
                    add("\u00A0" + "_Play".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextNormalBrush);
                    break;
                case ActionType.OpenWebsite:
                    add("\u00A0" + "_Open".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.ExecuteCommand:
                    add(" " + "_Execute".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextNormalBrush);
                    break;
                case ActionType.Pause:
                    add(" " + ActionDefinitions.EnumLabel<PauseType>(getParameter(1)), TextGrayBrush);
                    // Only the exact string "0" in parameter 1 adds the numeric duration and the
                    // millisecond unit; any other pause type shows just its label.
                    if (action.Parameters.Length > 1 && action.Parameters[1] == "0")
                    {
                        add(" " + getParameter(0), TextNormalBrush);
                        add(" " + "_Ms".GetResource(), TextGrayBrush);
                    }
                    break;
                case ActionType.IfProcessActive:
                    add("\u00A0" + "_IfProcessActive".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextRedBrush);
                    break;
                case ActionType.IfProcessOpen:
                    add("\u00A0" + "_IfProcessOpen".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextRedBrush);
                    break;
                case ActionType.IfWebsiteOpen:
                    add("\u00A0" + "_IfWebsiteOpen".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.MouseButton:
                    add(" " + ActionDefinitions.EnumLabel<ButtonAction>(getParameter(1)) + " ", TextGrayBrush);
                    add(ActionDefinitions.EnumLabel<MouseButton>(getParameter(0)), TextBlueBrush);
                    break;
                case ActionType.HttpWebRequest:
                    add("\u00A0" + "_HttpWebRequest".GetResource() + " ", TextGrayBrush);
                    // The variable name from parameter 2 is shown in braces, followed by a space,
                    // only when a third parameter exists and NotVoid accepts it; otherwise an
                    // empty run is added.
                    add(action.Parameters.Length > 2 && getParameter(2).NotVoid() ? "{" + getParameter(2) + "} " : "", TextNormalBrush);
                    add(ActionDefinitions.EnumLabel<HttpWebRequestMethod>(getParameter(0)), TextNormalBrush);
                    // This run uses br_LogoBlue looked up at this call, not the cached
                    // TextBlueBrush field.
                    add(" " + getParameter(1), "br_LogoBlue".GetResource<SolidColorBrush>());
                    break;
                case ActionType.SetVariable:
                    add("\u00A0" + "_SetVariable".GetResource() + " ", TextGrayBrush);
                    add("{" + getParameter(0) + "}", TextNormalBrush);
                    add(" " + "_Value".GetResource() + " ", TextGrayBrush);
                    add(getParameter(1), TextNormalBrush);
                    // Parameters 2 and 3 add an operation and an operand. Convert.ToInt32 throws
                    // on a blank or non-numeric parameter 2, which sends the step to the ToString
                    // fallback.
                    if (action.Parameters.Length > 2)
                    {
                        add(" " + ActionItemViewModel.ArithmeticOperations[Convert.ToInt32(getParameter(2))] + " ", TextBlueBrush);
                        add(getParameter(3), TextNormalBrush);
                    }
                    break;
                case ActionType.IfVariableValue:
                    add("\u00A0" + "_IfVariableValue".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextNormalBrush);
                    add(" " + ActionDefinitions.EnumLabel<VariableOperator>(getParameter(1)) + " ", TextBlueBrush);
                    add(getParameter(2), TextNormalBrush);
                    break;
                case ActionType.IfWebsiteNavValue:
                    add("\u00A0" + "_IfWebsiteNavValue".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.ShowWindow:
                    add(" " + ActionDefinitions.EnumLabel<ShowWindowCommandType>(getParameter(1)) + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    // The arrow and parameter 2 appear whenever a third parameter exists, even if
                    // it is blank.
                    if (action.Parameters.Length > 2)
                    {
                        add(" -> ", TextGrayBrush);
                        add(getParameter(2), TextBlueBrush);
                    }
                    break;
                case ActionType.WebPageFocus:
                    add("\u00A0" + "_Focus".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.WebPageClick:
                    add("\u00A0" + "_Click".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.WebPageGetText:
                    add("\u00A0" + "_ActionType_WebPageGetText".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    add(" " + Variable.EnBracket(getParameter(1)), TextGrayBrush);
                    break;
                case ActionType.WebPageNavigate:
                    add("\u00A0" + "_Navigate".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0) + " " + ActionDefinitions.EnumLabel<WebPageNavigateAction>(getParameter(1)) + " " + getParameter(2), TextBlueBrush);
                    break;
                case ActionType.WebPageNavClick:
                    add("\u00A0" + "_NavClick".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.OpenPopup:
                    add("\u00A0" + "_OpenPopup".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0) + " " + getParameter(1), TextBlueBrush);
                    break;
                case ActionType.MouseMoveOn:
                    add("\u00A0" + "_MouseMoveOn".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0) + " " + getParameter(1), TextBlueBrush);
                    break;
                case ActionType.Else:
                    add("\u00A0" + "_ActionType_Else".GetResource(), TextGrayBrush);
                    break;
                case ActionType.EndBlock:
                    add("\u00A0" + "_ActionType_EndBlock".GetResource(), TextGrayBrush);
                    break;
                case ActionType.Comment:
                    add("\u00A0//" + getParameter(0), TextGreenBrush);
                    break;
                case ActionType.MouseScroll:
                    add("\u00A0" + "_ActionType_MouseScroll".GetResource() + " ", TextGrayBrush);
                    add(ActionDefinitions.EnumLabel<MouseScrollType>(getParameter(0)), TextBlueBrush);
                    add(" " + "_CommandAction_Label_MouseScroll".GetResource() + " ", TextGrayBrush);
                    add(getParameter(1), TextBlueBrush);
                    break;
                case ActionType.StateSwitching:
                    add(" " + ActionDefinitions.EnumLabel<StateSwitchingAction>(getParameter(1)), TextBlueBrush);
                    // A blank parameter 0 is displayed as the localized _Everything text instead
                    // of an empty name.
                    add(" " + (string.IsNullOrWhiteSpace(getParameter(0)) ? "_Everything".GetResource() : getParameter(0)), TextBlueBrush);
                    break;
                case ActionType.RandomActionBlock:
                    add("\u00A0" + "_ActionType_RandomActionBlock".GetResource(), TextGrayBrush);
                    break;
                case ActionType.Loop:
                    add("\u00A0" + "_ActionType_Loop".GetResource(), TextGrayBrush);
                    add(" " + getParameter(0) + " " + "_Times".GetResource(), TextBlueBrush);
                    break;
                case ActionType.JetAim:
                    add("\u00A0" + "_ActionType_JetAim".GetResource(), TextGrayBrush);
                    break;
                case ActionType.BatchScript:
                    add("\u00A0" + "_ActionType_BatchScript".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.Break:
                    add("\u00A0" + "_ActionType_Break".GetResource(), TextGrayBrush);
                    break;
                case ActionType.WaitNextPhrase:
                    add("\u00A0" + "_ActionType_WaitNextPhrase".GetResource() + " ", TextGrayBrush);
                    add("{" + getParameter(0) + "} ", TextBlueBrush);
                    add(getParameter(1), TextNormalBrush);
                    add(" " + "_Ms".GetResource(), TextGrayBrush);
                    break;
                case ActionType.ScheduleEvent:
                    add("\u00A0" + "_ActionType_ScheduleEvent".GetResource() + " ", TextGrayBrush);
                    add(ActionDefinitions.EnumLabel<ScheduleEventType>(getParameter(0)) + " " + getParameter(1), TextBlueBrush);
                    break;
                case ActionType.Notify:
                    add("\u00A0" + "_ActionType_Notify".GetResource() + " ", TextGrayBrush);
                    // Only parameter 1 is displayed for this type; parameter 0 is not shown.
                    add(getParameter(1), TextBlueBrush);
                    break;
                case ActionType.VoiceCommand:
                    add("\u00A0" + "_ActionType_VoiceCommand".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextBlueBrush);
                    break;
                case ActionType.GetUrlSelectorText:
                    add("\u00A0" + "_ActionType_GetUrlSelectorText".GetResource() + " ", TextGrayBrush);
                    // The bracketed parameter 3 comes first, ahead of the method label from
                    // parameter 0 and then parameters 1 and 2.
                    add(Variable.EnBracket(getParameter(3)) + " ", TextGrayBrush);
                    add(ActionDefinitions.EnumLabel<HttpWebRequestMethod>(getParameter(0)) + " ", TextNormalBrush);
                    add(getParameter(1), TextBlueBrush);
                    add(" " + getParameter(2), TextNormalBrush);
                    break;
                case ActionType.While:
                    add("\u00A0" + "_ActionType_While".GetResource() + " ", TextGrayBrush);
                    add(getParameter(0), TextNormalBrush);
                    add(" " + ActionDefinitions.EnumLabel<VariableOperator>(getParameter(1)) + " ", TextBlueBrush);
                    add(getParameter(2), TextNormalBrush);
                    break;
                default:
                    // An unhandled action type throws here, but the surrounding catch turns that
                    // into the ToString fallback, so an unknown type still renders as plain gray
                    // text with no icon.
                    throw new ArgumentOutOfRangeException();
            }
        }
        catch (Exception)
        {
            // The icon and runs already added for this step are dropped before the fallback text.
            while (inlines.Count > firstInline)
                inlines.Remove(inlines.LastInline);
            // A single gray fallback run. Because the icon was removed too, a failed step shows no
            // icon.
            inlines.Add(new Run(action.ToString()) { Foreground = TextGrayBrush });
        }
    }

    /// <summary>
    /// Brushes resolved once through GetResource during type initialization and shared by every
    /// instance. TextGrayBrush also colours the separators in both rebuild callbacks.
    /// </summary>
    private static readonly Brush TextGrayBrush = "br_GrayText".GetResource<SolidColorBrush>();
    private static readonly Brush TextNormalBrush = "br_Foreground".GetResource<SolidColorBrush>();
    private static readonly Brush TextBlueBrush = "br_LogoBlue".GetResource<SolidColorBrush>();
    private static readonly Brush TextRedBrush = "br_LogoRed".GetResource<SolidColorBrush>();
    private static readonly Brush TextGreenBrush = "br_LogoGreen".GetResource<SolidColorBrush>();
}
