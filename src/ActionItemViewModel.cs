/*
 * Wraps one CommandAction model for editing in a WPF list, exposing its string Parameters through
 * an indexer that grows the array on demand and normalizes values according to the action type.
 * Static arrays feed the editors' combo boxes: most are enum names turned into localized resource
 * strings, while PackNames, Processes and SoundList start null and are filled in the background by
 * InitializeLookups and LoadSoundList. Browse opens a picker chosen by the action type and writes
 * the result back through the indexer, so each edit raises an "Item[]" notification. For KeyDown
 * actions, OnPreviewKeyDown captures the pressed keys and turns them into text such as
 * "Ctrl+Shift+A".
 */
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Microsoft.Win32;
using Jaldenex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

internal class ActionItemViewModel : ModelViewModelBase<Ixrelio.Common.Model.CommandAction>
{
  #region StaticReadonlyHeap

  /// <summary>
  /// Each resource key is the prefix plus the enum member name, so a member named X looks up
  /// "_MouseButton_X"; the arrays below follow the same pattern.
  /// </summary>
  public static string[] MouseButtons { get; } = Enum.GetNames(typeof(MouseButton)).Select(b => ResourceExtensions.GetResource("_MouseButton_" + b)).ToArray();

  /// <summary>
  /// Unlike its neighbours, these are the raw enum names, not localized strings.
  /// </summary>
  public static string[] HttpWebRequestMethods { get; } = Enum.GetNames(typeof(HttpWebRequestMethod));

  public static string[] VariableOperators { get; } = Enum.GetNames(typeof(VariableOperator)).Select(b => ResourceExtensions.GetResource("_VariableOperator_" + b)).ToArray();

  public static string[] ButtonActions { get; } = Enum.GetNames(typeof(ButtonAction)).Select(b => ResourceExtensions.GetResource("_ButtonAction_" + b)).ToArray();

  public static string[] ShowWindowCommandTypes { get; } = Enum.GetNames(typeof(ShowWindowCommandType)).Select(b => ResourceExtensions.GetResource("_ShowWindowCommandType_" + b)).ToArray();

  public static string[] CloseAppBehaviours { get; } = Enum.GetNames(typeof(CloseAppBehaviour)).Select(b => ResourceExtensions.GetResource("_CloseAppBehaviour_" + b)).ToArray();

  public static string[] WebPageNavigateActions { get; } = Enum.GetNames(typeof(WebPageNavigateAction)).Select(b => ResourceExtensions.GetResource("_WebPageNavigateAction_" + b)).ToArray();

  public static string[] MouseMoveTypes { get; } = Enum.GetNames(typeof(MouseMoveType)).Select(b => ResourceExtensions.GetResource("_MouseMoveType_" + b)).ToArray();

  public static string[] MouseScrollTypes { get; } = Enum.GetNames(typeof(MouseScrollType)).Select(b => ResourceExtensions.GetResource("_MouseScrollType_" + b)).ToArray();


  /// <summary>
  /// Null until InitializeLookups finishes; holds distinct pack names in sorted order.
  /// </summary>
  public static string[] PackNames { get; private set; }

  public static string[] StateSwitchingActions { get; } = Enum.GetNames(typeof(StateSwitchingAction)).Select(b => ResourceExtensions.GetResource("_StateSwitchingAction_" + b)).ToArray();

  public static string[] ScheduleEventTypes { get; } = Enum.GetNames(typeof(ScheduleEventType)).Select(b => ResourceExtensions.GetResource("_ScheduleEventType_" + b)).ToArray();

  public static string[] PauseTypes { get; } = Enum.GetNames(typeof(PauseType)).Select(b => ResourceExtensions.GetResource("_PauseType_" + b)).ToArray();

  public static string[] NotificationTypes { get; } = Enum.GetNames(typeof(NotificationType)).Select(b => ResourceExtensions.GetResource("_NotificationType_" + b)).ToArray();

  public static string[] TextPasteModes { get; } = Enum.GetNames(typeof(TextPasteMode)).Select(b => ResourceExtensions.GetResource("_TextPasteMode_" + b)).ToArray();

  public static string[] MouseMoveTranslates { get; } = Enum.GetNames(typeof(MouseMoveTranslation)).Select(b => ResourceExtensions.GetResource("_MouseMoveTranslation_" + b)).ToArray();

  /// <summary>
  /// Shared by every instance and null until the first LoadSoundList completes.
  /// </summary>
  public static string[] SoundList { get; private set; }

  /// <summary>
  /// Entries carry an ".exe" suffix; Browse strips it when searching for a running browser.
  /// </summary>
  public static string[] Processes { get; private set; }

  /// <summary>
  /// Holds the sound load while it is in flight, so that other instances await the same task
  /// instead of starting a second load; it is reset to null afterwards.
  /// </summary>
  private static Task<string[]> _soundListTask;

  /// <summary>
  /// The list starts with an empty entry; two entries are localized and the rest are literal
  /// operation names.
  /// </summary>
  public static string[] ArithmeticOperations { get; } = new[] { "",
    "+", "-", "*", "/", "%", "^", "Sqrt", "Max", "Min", "Abs", "Round", "Rand", ResourceExtensions.GetResource("_ReplaceWith"), ResourceExtensions.GetResource("_WordReplaceWith"), "RegExReplace", "RegExMatch", "TextRange", "GetJSONProperty", "ToUpper", "ToLower", "ToSentence", "Split" };

  /// <summary>
  /// Process names without ".exe", compared case-insensitively by IsBrowserProcess and by Browse.
  /// </summary>
  private static readonly string[] ChromiumBrowsers = { "chrome", "browser", "opera", "vivaldi", "chromium", "amigo", "cyberfox", "slimjet", "orbitum" };

  #endregion

  private const string Firefox = "firefox";
  private ICommand _browseCommand;
  private readonly ICommand _removeCommand;
  private readonly Action<FrameworkElement, DragEventArgs> _dragItem;
  private readonly Action<FrameworkElement, GiveFeedbackEventArgs> _giveFeedback = DragDropHandlers.GiveFeedbackAction;
  private readonly Action<FrameworkElement, MouseButtonEventArgs> _startDragDrop = DragDropHandlers.MouseDownAction;
  private readonly Action<FrameworkElement, KeyEventArgs> _preview;
  /// <summary>
  /// Keys that contribute only the modifier prefix in OnPreviewKeyDown; WPF reports Key.System for
  /// keys pressed together with Alt.
  /// </summary>
  private readonly Key[] _modifierKeys = { Key.LeftCtrl, Key.RightCtrl, Key.LeftAlt, Key.RightAlt, Key.System, Key.LeftShift, Key.RightShift };
  private Thickness _indent = new Thickness(0);
  private bool _isManualKeyInputEnabled;

  /// <summary>
  /// False while the constructor runs and true afterwards; the indexer setter plays a sound preview
  /// only when it is true.
  /// </summary>
  private readonly bool _firstSoundPlayPrevented;

  /// <summary>
  /// A null deleteItemAction leaves RemoveCommand null. Comment actions are padded with empty
  /// strings up to four parameters, so a model with two parameters ends up with four.
  /// </summary>
  public ActionItemViewModel(Ixrelio.Common.Model.CommandAction model, Action<ActionItemViewModel> deleteItemAction, Action<FrameworkElement, DragEventArgs> dragItemAction)
    : base(model)
  {
    _removeCommand = deleteItemAction != null ? new RelayCommand<ActionItemViewModel>(deleteItemAction) : null;
    _dragItem = dragItemAction;
    _preview = OnPreviewKeyDown;

    if (Type == ActionType.PlaySound)
      LoadSoundList();
    if (Type == ActionType.Comment)
      while (Model.Parameters.Length < 4)
        PushOneEmptyItem();

    _firstSoundPlayPrevented = true;
  }

  /// <summary>
  /// Replaces Parameters with a copy one element longer that ends in "", for example ["a","b"]
  /// becomes ["a","b",""]. Code holding the old array keeps seeing the old length.
  /// </summary>
  private void PushOneEmptyItem()
  {
    var newParameters = new string[Model.Parameters.Length + 1];
    var i = 0;
    for (; i < Model.Parameters.Length; i++)
      newParameters[i] = Model.Parameters[i];
    newParameters[i] = "";
    Model.Parameters = newParameters;
  }

  /// <summary>
  /// Ignored unless the action is KeyDown and manual input is off. The event is marked handled so
  /// the key is not typed into the box.
  /// </summary>
  public void OnPreviewKeyDown(FrameworkElement _, KeyEventArgs args)
  {
    if (Type != ActionType.KeyDown || IsManualKeyInputEnabled)
      return;
    args.Handled = true;
    var modifiers = Keyboard.Modifiers;
    // The prefix order is fixed as Win, Ctrl, Shift, Alt. Assigning through the indexer also
    // applies the KeyDown trimming.
    this[0] = (modifiers.HasFlag(ModifierKeys.Windows) ? "Win+" : "")
              + (modifiers.HasFlag(ModifierKeys.Control) ? "Ctrl+" : "")
              + (modifiers.HasFlag(ModifierKeys.Shift) ? "Shift+" : "")
              + (modifiers.HasFlag(ModifierKeys.Alt) ? "Alt+" : "");
    // A modifier pressed on its own drops the trailing "+", so holding Ctrl gives "Ctrl"; any
    // other key is appended, so Ctrl+Shift+A gives "Ctrl+Shift+A".
    if (_modifierKeys.Contains(args.Key))
    {
      if (this[0].EndsWith("+"))
        this[0] = this[0].Remove(this[0].Length - 1);
    }
    else this[0] += args.Key.ToString();
  }

  /// <summary>
  /// Reading or writing past the end grows Parameters with empty strings, so reading index 5 of a
  /// two-element array returns "" and leaves six elements.
  /// </summary>
  public string this[int index]
  {
    get
    {
      while (Model.Parameters.Length <= index)
        PushOneEmptyItem();
      return Model.Parameters[index];
    }
    set
    {
      while (Model.Parameters.Length <= index)
        PushOneEmptyItem();
      if (Type == ActionType.KeyDown && index == 0)
      {
        // For the first KeyDown parameter, the exact value "elete" is stored as "Delete", and
        // surrounding spaces are trimmed.
        if (value == "elete")
          value = "Delete";
        if (value.StartsWith(" ") || value.EndsWith(" "))
          value = value.Trim();
      }
      if (Type == ActionType.Pause)
      {
        // Every Pause parameter keeps only its digits, so "-12ms" becomes "12". An empty result,
        // or digits too long for int, becomes "0", and anything above 5000 is clamped, so "7000"
        // becomes "5000".
        value = new string(value.Where(char.IsDigit).ToArray());
        if (!int.TryParse(value, out var v))
          value = "0";
        else
        {
          if (v < 0)
            value = "0";
          if (v > 5000)
            value = "5000";
        }
      }
      if (Type == ActionType.DateTimeCalculations && index == 0)
      {
        // Writing parameter 0 resets parameter 1 through this same indexer: "0" gives the current
        // date-time text, and any other value gives TimeSpan.Zero's text. The nested call uses
        // index 1, so it does not recurse further.
        this[1] = value == "0" //Формат вывода / форматирование
          ? DateTime.Now.ToString()
          : TimeSpan.Zero.ToString();
      }
      // The sound is previewed only if it is a known sound, differs from the stored value and
      // construction has finished. The copy in soundName is spoken on a thread-pool task.
      if (Type == ActionType.PlaySound && SoundList != null && SoundList.Contains(value) && value != Model.Parameters[index] && _firstSoundPlayPrevented)
      {
        var soundName = value;
        Task.Run(() => AppBootstrap.VoiceOutput.SpeakText(soundName));
      }

      Model.Parameters[index] = value;
      // "Item[]" is the name WPF bindings use for indexers, so every indexed binding on this item
      // refreshes.
      RaisePropertyChangedExplicit("Item[]");
    }
  }

  /// <summary>
  /// async void, so callers cannot await it. Both lookups are built on a thread-pool thread and
  /// appear only once it finishes.
  /// </summary>
  public static async void InitializeLookups()
  {
    await Task.Run(() =>
    {
      // Duplicate pack names collapse to one entry, and the list is sorted with the default string
      // comparer.
      PackNames = AppBootstrap.SettingsRoot.Data.Packs
        .Select(b => b.Name)
        .Distinct()
        .OrderBy(b => b)
        .ToArray();
      //Filling Process combobox
      Processes = Process.GetProcesses().Where(b =>
        {
          // Only processes with a main window or from WindowsApps are listed; one whose main
          // module cannot be read may have exited and is left out.
          if (b.ProcessName == "ApplicationFrameHost") return false;
          if (b.MainWindowHandle != IntPtr.Zero) return true;
          try
          {
            if (b.MainModule.FileName.Contains("\\WindowsApps\\")) return true;
          }
          catch //App is closed
          {
            // ignored
          }
          return false;
        })
        .Select(b => b.ProcessName + ".exe")
        .Distinct()
        .OrderBy(b => b)
        .ToArray();
    });
  }

  /// <summary>
  /// The first caller starts the load and stores the result; callers arriving meanwhile await the
  /// same task. Each caller raises "Sounds" so that its own bindings refresh.
  /// </summary>
  private async void LoadSoundList()
  {
    if (SoundList != null)
      return;
    if (_soundListTask == null)
    {
      _soundListTask = Task.Run(() => LoadSoundNames());
      SoundList = await _soundListTask;
      _soundListTask = null;
    }
    else
      await _soundListTask;
    RaisePropertyChangedExplicit("Sounds");
  }

  /// <summary>
  /// Merges names from the API, the user sounds folder and the Windows media folder. A source that
  /// throws contributes nothing, so a failed request still leaves the local sounds.
  /// </summary>
  private static string[] LoadSoundNames()
  {
    IEnumerable<string> serviceSounds;
    try
    {
      serviceSounds = JsonConvert.DeserializeObject<string[]>(AppBootstrap.ApiClient.GetSoundsList());
    }
    catch
    {
      serviceSounds = new string[0];
    }
    IEnumerable<string> userSounds;
    try
    {
      userSounds = Directory.GetFiles(AppEnvironment.SoundsFolder).Select(Path.GetFileNameWithoutExtension);
    }
    catch
    {
      userSounds = new string[0];
    }
    IEnumerable<string> systemSounds;
    try
    {
      // Only files ending in ".wav" are taken, matched case-sensitively, and listed without their
      // extension.
      systemSounds = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "media"))
        .Where(b => b.EndsWith(".wav"))
        .Select(Path.GetFileNameWithoutExtension);
    }
    catch
    {
      systemSounds = new string[0];
    }
    // Union already drops duplicates, so a name present in several sources appears once.
    return serviceSounds.Union(userSounds).Union(systemSounds).Distinct().ToArray();
  }

  /// <summary>
  /// Expects the name without ".exe"; matching ignores case.
  /// </summary>
  private static bool IsBrowserProcess(string processName)
  {
    return processName.Equals(Firefox, StringComparison.OrdinalIgnoreCase)
           || ChromiumBrowsers.Any(b => b.Equals(processName, StringComparison.OrdinalIgnoreCase));
  }

  /// <summary>
  /// Instance view of the static list, so bindings can refresh on the "Sounds" notification.
  /// </summary>
  public string[] Sounds => SoundList;

  #region Link and Command Text

  /// <summary>
  /// Created on first access and then reused.
  /// </summary>
  public ICommand BrowseCommand => _browseCommand ?? (_browseCommand = new RelayCommand(Browse));
  public ActionType Type => Model.Type;
  #endregion

  public ICommand RemoveCommand => _removeCommand;
  public Action<FrameworkElement, DragEventArgs> DragItem => _dragItem;
  public Action<FrameworkElement, GiveFeedbackEventArgs> GiveFeedback => _giveFeedback;
  public Action<FrameworkElement, MouseButtonEventArgs> StartDragDrop => _startDragDrop;
  public Action<FrameworkElement, KeyEventArgs> PreviewKeyDown => _preview;

  /// <summary>
  /// Raises a notification only when the value actually changes.
  /// </summary>
  public Thickness Indent
  {
    get => _indent;
    set
    {
      if (_indent == value)
        return;
      _indent = value;
      RaisePropertyChanged(nameof(Indent));
    }
  }

  /// <summary>
  /// When true, OnPreviewKeyDown returns early and keys are typed normally. The notification is
  /// raised even when the value is unchanged.
  /// </summary>
  public bool IsManualKeyInputEnabled
  {
    get => _isManualKeyInputEnabled;
    set
    {
      _isManualKeyInputEnabled = value;
      RaisePropertyChanged(nameof(IsManualKeyInputEnabled));
    }
  }



  /// <summary>
  /// Returns null unless this is a MouseMove in Path mode with a non-blank fourth parameter.
  /// Otherwise it returns (separator count + 1) / 2: if the separators are commas, "10,20,30,40"
  /// has three commas and gives (3+1)/2 = 2 points.
  /// </summary>
  public string DotsCount
  {
    get
    {
      if (Type != ActionType.MouseMove || !int.TryParse(Model.Parameters[2], out int moveType) || moveType != (int)MouseMoveType.Path || Model.Parameters.Length <= 3 || string.IsNullOrWhiteSpace(Model.Parameters[3]))
        return null;
      return ((Model.Parameters[3].Count(b => IxrelioConst.Coma.Contains(b)) + 1) / 2).ToString();
    }
  }

  #region Icon

  public Geometry Icon => ActionDefinitions.GetIcon(Type);

  public SolidColorBrush Color => ActionDefinitions.GetCategoryBrush(Type);

  #endregion

  #region Browse

  /// <summary>
  /// async void run by BrowseCommand; the catch at the end logs any exception from a dialog or
  /// input step, so nothing reaches the caller.
  /// </summary>
  private async void Browse()
  {
    try
    {
      switch (Type)
      {
        case ActionType.MoveFile:
        case ActionType.PlaySound:
        {
          // The chosen path goes into parameter 0; cancelling leaves it unchanged.
          var ofd = new OpenFileDialog();
          if (ofd.ShowDialog() == true)
            this[0] = ofd.FileName;
          break;
        }
        case ActionType.LinkedText:
        case ActionType.WebPage:
        case ActionType.LinkedTextAndClipboard:
        case ActionType.LinkedClipboard:
        case ActionType.LinkedTextAndField:
        case ActionType.GetWebText:
        case ActionType.LinkedClipboardAndText:
        case ActionType.RegionOfWebPage:
        {
          // Uses the first browser found in the sorted Processes list and brings its first window
          // with a handle to the front before the point picker opens.
          var browserProcess = Processes.Select(b => b.Replace(".exe", "")).FirstOrDefault(IsBrowserProcess);
          if (browserProcess != null)
          {
            var windowHandle = Process.GetProcessesByName(browserProcess).Select(b => b.MainWindowHandle).FirstOrDefault(b => b != IntPtr.Zero);
            if (windowHandle != IntPtr.Zero)
            {
              MouseWindowInfo.MaximizeWindow(windowHandle);
              MouseWindowInfo.SetForegroundWindow(windowHandle);
              MouseWindowInfo.SetActiveWindow(windowHandle);
            }
          }
          var pointDialog = new SelectPointOnScreenDialog(MouseMoveTranslation.Absolute);
          if (pointDialog.ShowDialog() != true)
            break;
          // The right click is sent after the user picks a point; ActiveProcessInfo is then
          // refreshed to find out which browser is in front.
          InputSimulator.SendMouseButton(ButtonAction.Press, MouseButton.Right);
          ActiveProcessInfo.Refresh();
          // Keys are sent through the browser's context menu with fixed waits between steps so
          // each menu can open; the sequences depend on each browser's menu layout.
          if (ChromiumBrowsers.Any(b => b.Equals(ActiveProcessInfo.activeBrowserName, StringComparison.OrdinalIgnoreCase)))
          {
            await Task.Delay(400);
            InputSimulator.SendKeys("Up,Enter", ButtonAction.Press);
            await Task.Delay(2000);
            InputSimulator.SendKeys("Shift+F10", ButtonAction.Press);//Chrome
            await Task.Delay(200);
            InputSimulator.SendCommand("Copy");
            InputSimulator.SendKeys("Right", ButtonAction.Press);
            await Task.Delay(200);
            InputSimulator.SendKeys(ActiveProcessInfo.activeBrowserName == "chrome" ? "Up,Up,Enter" : "Down,Enter", ButtonAction.Press); //inspect
            await Task.Delay(200);
            InputSimulator.SendKeys("Ctrl+Shift+I", ButtonAction.Press);
          }
          else if (ActiveProcessInfo.activeBrowserName == Firefox)
          {
            await Task.Delay(400);
            InputSimulator.SendKeys("Q", ButtonAction.Press);
            await Task.Delay(2000);
            InputSimulator.SendKeys("Shift+F10", ButtonAction.Press);
            await Task.Delay(200);
            InputSimulator.SendKeys("Down,Down,Down,Down,Down,Down,Down,Down,Down,Right", ButtonAction.Press);
            await Task.Delay(200);
            InputSimulator.SendKeys("S", ButtonAction.Press);
            await Task.Delay(200);
            InputSimulator.SendKeys("Ctrl+Shift+I", ButtonAction.Press);
          }
          else
          {
            // For any other foreground process, a warning is shown and the parameters are left
            // untouched.
            AppBootstrap.Notifier.Notify(ResourceExtensions.GetResource("_ClickInBrowser"), NotificationType.Warning, 2d, null, false);
            return;
          }

          await Task.Delay(500);
          // The copied text goes into parameter 2 for LinkedClipboardAndText, 1 for
          // LinkedTextAndField, and 0 otherwise. The main window is shown before the clipboard is
          // read.
          int startIndex = 0;
          if (Type == ActionType.LinkedClipboardAndText)
            startIndex = 2;
          if (Type == ActionType.LinkedTextAndField)
            startIndex = 1;
          AppEnvironment.ShowMainWindow();
          this[startIndex] = Clipboard.GetText();
          break;
        }
        // Path mode, where parameter 2 equals Path. The dialog starts from the point in parameters
        // 0 and 1, with 0 used when parsing fails, and from the guide points stored in parameter
        // 3.
        case ActionType.MouseMove when ActionDefinitions.GetIntParameter(Model.Parameters, 2) == (int)MouseMoveType.Path:
        {
          int.TryParse(this[0], out var startX);
          int.TryParse(this[1], out var startY);
          var scribble = new ScribbleDialog
          {
            OriginPoint = new MouseWindowInfo.ScreenPoint(startX, startY),
            GuidePoints = RangeExtensions.ParseRanges(this[3]),
          };
          if (scribble.ShowDialog() != true)
            break;
          this[0] = scribble.FirstPoint.X.ToString();
          this[1] = scribble.FirstPoint.Y.ToString();
          this[3] = RangeExtensions.ToRangeString(scribble.Points.ToArray());
          // The indexer raises only "Item[]", so DotsCount has to be refreshed explicitly.
          RaisePropertyChanged(nameof(DotsCount));
          AppBootstrap.Logger.Log(this[3], NotificationType.Notify, LogLevel.Extended);
          break;
        }
        // Every other MouseMove. Parameter 3 is read as the coordinate translation for the picker,
        // and the picked point goes into parameters 0 and 1.
        case ActionType.MouseMove: //Move
          var pointSelector = new SelectPointOnScreenDialog((MouseMoveTranslation)ActionDefinitions.ParseInt(this[3]));
          if (pointSelector.ShowDialog() != true)
            break;
          this[0] = pointSelector.X.ToString();
          this[1] = pointSelector.Y.ToString();
          break;

        case ActionType.Indication:
          // The picker opens without blocking; its Result task reports whether a window was chosen
          // before parameters 0 and 1 are written.
          var windowSelector = new SelectWindowOnScreenDialog();
          windowSelector.ShowWindowAsync();
          if (!await windowSelector.Result)
            break;

          this[0] = windowSelector.ItemAction;
          this[1] = windowSelector.ItemName;

          break;
      }
    }
    catch (Exception ex)
    {
      AppBootstrap.Logger.Log(ex, LogLevel.Normal);
    }
  }
  #endregion
}
