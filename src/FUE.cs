/*
 * Runs the first-use walkthrough steps, which the user can finish by saying a phrase or by a close
 * command, plus diff, log and donation view models and two display converters. Each step derives
 * from FueStepViewModel: it registers a spoken phrase with the shared PhraseMatcher on
 * construction and holds an action that sets a user setting flag. CleanUp runs that action, then
 * unregisters the phrase. Dismiss clears the action first, so the step closes without being marked
 * done. FormatConverter.Format is shared by both converters, so one switch of format keys serves
 * the plain and the server-labelled display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Comparers;
using Jaldenex;

// ReSharper disable once CheckNamespace
internal class BrowserFueViewModel : FueStepViewModel
{
    /// <summary>
    /// Each tile owns a voice phrase in the shared matcher, so every tile here must be cleaned up
    /// through this view model's CleanUp to unregister it.
    /// </summary>
    public ObservableCollection<BrowserTile> Tiles
    {
        get { return _tiles; }
    }
    private readonly ObservableCollection<BrowserTile> _tiles = new ObservableCollection<BrowserTile>();

    private bool _isAnimationVisible;
    public bool IsAnimationVisible
    {
        get { return _isAnimationVisible; }
        set
        {
            _isAnimationVisible = value;
            RaisePropertyChanged("IsAnimationVisible");
        }
    }
    public bool IsControlsVisible
    {
        get { return _isControlsVisible; }
        set
        {
            _isControlsVisible = value;
            RaisePropertyChanged("IsControlsVisible");
        }
    }

    private bool _isControlsVisible = true;

    /// <summary>
    /// Saying the skip phrase closes the step and sets the browser walkthrough flag, because the
    /// base step runs that lambda in CleanUp.
    /// </summary>
    public BrowserFueViewModel() : base(ResourceExtensions.GetResource("_FUE_Browser_Skip"), () => AppBootstrap.SettingsRoot.User.IsBrowserFueCompleted = true)
    {
        // The GUID parsed from each string keys the tile's icon in the image loader. The second
        // argument is the display name and the third is the localized voice phrase.
        Tiles.Add(new BrowserTile(CloseAfterDelay, "o9czyf28mE2wL57xLfR19g".ParseGuid(), "Chrome", ResourceExtensions.GetResource("_Chrome"),
            "https://chrome.google.com/webstore/detail/ixrelio-chromium-extension/kkfnfemdemphdadfolkmoimpeibeiadc"));
        Tiles.Add(new BrowserTile(CloseAfterDelay, "XXQRhKlFgk2orum2b91qPA".ParseGuid(), "Opera", ResourceExtensions.GetResource("_Opera"),
            "https://addons.opera.com/ru/extensions/details/ixrelio-chromium-extension/"));
        Tiles.Add(new BrowserTile(CloseAfterDelay, "fJWxGc0zYUuspbfNuvhzWg".ParseGuid(), "Firefox", ResourceExtensions.GetResource("_FireFox"),
            "https://addons.mozilla.org/ru/firefox/addon/ixrelio-browser-extension/"));
        Tiles.Add(new BrowserTile(CloseAfterDelay, "u1FQcla-r0WuVfxn2DKQ4A".ParseGuid(), "Yandex", ResourceExtensions.GetResource("_Yandex"),
            "https://chrome.google.com/webstore/detail/ixrelio-chromium-extension/kkfnfemdemphdadfolkmoimpeibeiadc"));
        Tiles.Add(new BrowserTile(CloseAfterDelay, "0xgbrzJ3bUCvNkUirX1FxQ".ParseGuid(), "Vivaldi", ResourceExtensions.GetResource("_Vivaldi"),
            "https://chrome.google.com/webstore/detail/ixrelio-chromium-extension/kkfnfemdemphdadfolkmoimpeibeiadc"));
    }

    /// <summary>
    /// Hides the controls and shows the animation at once, then defers the real clean-up so the
    /// animation has time to play. Returning true reports the phrase as handled.
    /// </summary>
    protected override bool OnCloseRequested()
    {
        IsControlsVisible = false;
        IsAnimationVisible = true;
        // Each tile gets CloseAfterDelay as its post action, so opening any extension page also closes the
        // whole step after the delay.
        CloseAfterDelay();
        return true;
    }

    /// <summary>
    /// The method is async void, so it returns at the await and nothing observes it or its
    /// exceptions. After 1000 ms CleanUp runs, which removes the tile phrases and completes the
    /// step.
    /// </summary>
    private async void CloseAfterDelay()
    {
        await Task.Delay(1000);
        CleanUp();
    }

    /// <summary>
    /// Tiles are cleaned before the base, so every tile phrase is gone before the completion action
    /// and the step's own phrase removal run.
    /// </summary>
    public override void CleanUp()
    {
        foreach (var item in Tiles)
        {
            item.CleanUp();
        }
        base.CleanUp();
    }
}

// ReSharper disable once CheckNamespace
internal class BrowserTile : ViewModelBase
{
    private readonly PhraseMatcher _voicer;
    private readonly ImageLoader _imageLoader;
    private readonly Guid _id;
    private readonly Action _postAction;
    private readonly PhraseCheck _command;
    private System.Windows.Media.ImageSource _icon;
    private readonly string _name;
    private readonly string _url;
    private readonly ICommand _clickCommand;

    /// <summary>
    /// The private setter raises no change notification. RequestImage raises it explicitly and only
    /// when an image arrived.
    /// </summary>
    public System.Windows.Media.ImageSource Icon
    {
        get { return _icon; }
        private set { _icon = value; }
    }
    public string Name
    {
        get { return _name; }
    }
    public string Url
    {
        get { return _url; }
    }
    public ICommand ClickCommand
    {
        get { return _clickCommand; }
    }

    /// <summary>
    /// Registration happens in the constructor, so the tile answers its voice phrase from creation
    /// until CleanUp. Icon loading starts here and does not block construction.
    /// </summary>
    public BrowserTile(Action postAction, Guid id, string name, string voiceCommand, string url)
    {
        _voicer = AppBootstrap.PhraseMatcher;
        _imageLoader = AppBootstrap.ImageLoader;
        _postAction = postAction;
        _id = id;
        _name = name;
        _url = url;
        _clickCommand = new RelayCommand(Click);
        _command = new PhraseCheck(voiceCommand, ClickByVoice);
        _voicer.AddPhrase(_command);
        RequestImage();
    }
    /// <summary>
    /// This is async void: the constructor returns before the image arrives, and a null result
    /// leaves Icon null with no notification raised.
    /// </summary>
    private async void RequestImage()
    {
        Icon = await _imageLoader.GetImageAsync(new ImageKey(ImageCategory.Browsers, ImageSize.Small, _id));
        if (Icon != null)
        {
            RaisePropertyChangedExplicit("Icon");
        }
    }

    /// <summary>
    /// The button and voice paths do the same thing: start a process for the URL, then run the post
    /// action if one was given. A null post action is skipped.
    /// </summary>
    private void Click()
    {
        Try.StartProcess(Url);
        _postAction?.Invoke();
    }

    /// <summary>
    /// Returns true to tell the matcher the phrase was handled.
    /// </summary>
    private bool ClickByVoice()
    {
        Try.StartProcess(Url);
        _postAction?.Invoke();
        return true;
    }

    /// <summary>
    /// Removes the same PhraseCheck instance that the constructor added.
    /// </summary>
    public override void CleanUp()
    {
        _voicer.RemovePhrase(_command);
        base.CleanUp();
    }
}
// ReSharper disable once CheckNamespace
internal class AcceptRulesViewModel : FueStepViewModel
{
    /// <summary>
    /// A second phrase, besides the base close phrase, that backs out of the step.
    /// </summary>
    private readonly PhraseCheck _speechCommand;

    private readonly ICommand _cancelCommand;

    public ICommand CancelCommand
    {
        get { return _cancelCommand; }
    }

    /// <summary>
    /// Saying the accept phrase, or the close command, marks the publisher walkthrough completed.
    /// </summary>
    public AcceptRulesViewModel() : base(ResourceExtensions.GetResource("_IAcceptThisRules"), () => AppBootstrap.SettingsRoot.User.IsPublisherFUECompleted = true)
    {
        _cancelCommand = new RelayCommand(Cancel);
        _speechCommand = new PhraseCheck(ResourceExtensions.GetResource("_Back"), OnBack);
        actionHub.AddPhrase(_speechCommand);
    }

    /// <summary>
    /// Runs Cancel, which clears the completion action and finishes the walkthrough on the main
    /// workspace, then dismisses the step so its phrases are removed.
    /// </summary>
    protected virtual bool OnBack()
    {
        CancelCommand?.Execute(null);
        // Dismissed, so the step is not marked completed when the user backs out by voice.
        Dismiss();
        return true;
    }

    /// <summary>
    /// The back phrase is removed here and the close phrase in the base, so neither phrase outlives
    /// the step.
    /// </summary>
    public override void CleanUp()
    {
        actionHub.RemovePhrase(_speechCommand);
        base.CleanUp();
    }

    /// <summary>
    /// Clearing completeAction before any clean-up means a later CleanUp leaves the publisher flag
    /// unset.
    /// </summary>
    private void Cancel()
    {
        completeAction = null;
        MainWorkspace.Instance.FinishPublisherDiscriminationFUE();
    }
}
// ReSharper disable once CheckNamespace
internal abstract class FueStepViewModel : ViewModelBase
{
    /// <summary>
    /// The shared phrase matcher, taken from AppBootstrap; derived steps add their own phrases to
    /// it as well.
    /// </summary>
    protected readonly PhraseMatcher actionHub;
    private readonly PhraseCheck _sayClose;
    /// <summary>
    /// Null means that closing does not mark the step completed; Dismiss and
    /// AcceptRulesViewModel.Cancel set it to null.
    /// </summary>
    protected Action completeAction;
    private readonly ICommand _closeCommand;

    public ICommand CloseCommand
    {
        get { return _closeCommand; }
    }

    /// <summary>
    /// The phrase is registered here, so speech can close the step as soon as it is built. The
    /// close command skips OnCloseRequested and calls CleanUp directly.
    /// </summary>
    protected FueStepViewModel(string sayCloseString, Action completeAction)
    {
        actionHub = AppBootstrap.PhraseMatcher;
        _sayClose = new PhraseCheck(sayCloseString, OnCloseRequested);
        this.completeAction = completeAction;
        actionHub.AddPhrase(_sayClose);
        _closeCommand = new RelayCommand(CleanUp);
    }

    /// <summary>
    /// Derived steps override this to animate before closing. The base version closes at once and
    /// returns true as handled.
    /// </summary>
    protected virtual bool OnCloseRequested()
    {
        CleanUp();
        return true;
    }

    /// <summary>Another step replaces this one: its phrases go with it, and it is not marked done.</summary>
    public void Dismiss()
    {
        completeAction = null;
        CleanUp();
    }
    /// <summary>
    /// The order is completion action, then phrase removal, then base clean-up. An exception at any
    /// step is swallowed and the remaining steps are skipped.
    /// </summary>
    public override void CleanUp()
    {
        try
        {
            completeAction?.Invoke();
            actionHub.RemovePhrase(_sayClose);
            base.CleanUp();
        }
        catch
        {
            
        }
    }
}
// ReSharper disable once CheckNamespace
internal class HelloStepViewModel : FueStepViewModel
{
    /// <summary>
    /// The flags are bound by the view. OnCloseRequested flips them to hide the controls and play
    /// the closing animation.
    /// </summary>
    private bool _isAnimationVisible;
    public bool IsAnimationVisible
    {
        get { return _isAnimationVisible; }
        set
        {
            _isAnimationVisible = value;
            RaisePropertyChanged("IsAnimationVisible");
        }
    }
    public bool IsControlsVisible
    {
        get { return _isControlsVisible; }
        set
        {
            _isControlsVisible = value;
            RaisePropertyChanged("IsControlsVisible");
        }
    }
    /// <summary>
    /// Settings and the audio device list are exposed so the hello step can offer setup choices
    /// during the walkthrough.
    /// </summary>
    private readonly SettingsManager _settings;
    public SettingsManager Settings
    {
        get { return _settings; }
    }

    private readonly AudioHost _audioHost;
    public List<NamedEntry> AudioDevices
    {
        get { return _audioHost.AudioDevices; }
    }

    private bool _isControlsVisible = true;

    /// <summary>
    /// Saying the hello phrase closes the step after the animation and sets the initial walkthrough
    /// flag.
    /// </summary>
    public HelloStepViewModel() : base(ResourceExtensions.GetResource("_Hello"), () => AppBootstrap.SettingsRoot.User.IsInitialFUECompleted = true)
    {
        _settings = AppBootstrap.SettingsRoot;
        _audioHost = AppBootstrap.AudioInput;
    }

    protected override bool OnCloseRequested()
    {
        IsControlsVisible = false;
        IsAnimationVisible = true;
        CloseAfterDelay();
        return true;
    }

    /// <summary>
    /// The same one-second deferred close as the browser step. This step has no tiles, so only the
    /// base clean-up runs.
    /// </summary>
    private async void CloseAfterDelay()
    {
        await Task.Delay(1000);
        CleanUp();
    }
}

// ReSharper disable once CheckNamespace
internal class CommandsStepViewModel : FueStepViewModel
{
    /// <summary>
    /// A new list is built on every read: start a program, pause, then say a localized line. This
    /// is a sample command for the walkthrough to show.
    /// </summary>
    public List<CommandAction> CommandActions
    {
        get
        {
            var actions = new List<CommandAction>();

            actions.Add(new CommandAction
            {
                Type = ActionType.Program,
                Parameters = new string[] { "notepad.exe" }
            });

            actions.Add(new CommandAction
            {
                Type = ActionType.Sleep,
                Parameters = new string[] { "100" }
            });

            actions.Add(new CommandAction
            {
                Type = ActionType.Say,
                Parameters = new string[] { ResourceExtensions.GetResource("_FUE_Commands_NotepadIsOpen") }
            });

            return actions;
        }
    }
    /// <summary>
    /// Also rebuilt on every read. It holds a single action that speaks a localized line.
    /// </summary>
    public List<CommandAction> SecondCommandActions
    {
        get
        {
            var actions = new List<CommandAction>();

            actions.Add(new CommandAction
            {
                Type = ActionType.Say,
                Parameters = new string[] { ResourceExtensions.GetResource("_FUE_Commands_Word") }
            });

            return actions;
        }
    }
    /// <summary>
    /// Saying the resource phrase here marks the commands walkthrough completed.
    /// </summary>
    public CommandsStepViewModel() : base(ResourceExtensions.GetResource("_Well"), () => AppBootstrap.SettingsRoot.User.IsCommandsFUECompleted = true) { }
}
// ReSharper disable once CheckNamespace
internal class QaStepViewModel : FueStepViewModel
{

    /// <summary>
    /// Has no behavior beyond the base: its phrase closes the step and marks the Q&amp;A
    /// walkthrough completed.
    /// </summary>
    public QaStepViewModel() : base(ResourceExtensions.GetResource("_Understand"), () => AppBootstrap.SettingsRoot.User.IsQAFUECompleted = true) { }
}
// ReSharper disable once CheckNamespace
internal class NotificationLogEntry
{
    private readonly string _text;
    public string Text
    {
        get { return _text; }
    }
    private readonly NotificationType _type;
    public NotificationType Type
    {
        get { return _type; }
    }
    private readonly LogLevel _level;
    public LogLevel Level
    {
        get { return _level; }
    }
    public NotificationLogEntry(string text, NotificationType type, LogLevel level)
    {
        // The time is stamped once, at construction, using the "hh" 12-hour format with no AM/PM
        // marker. An entry made at 14:03:07.045 with text "x" reads "02:03:07.045:  x".
        _text = DateTime.Now.ToString("hh:mm:ss.fff:  ") + text;
        _type = type;
        _level = level;
    }

    public override string ToString()
    {
        return Text;
    }
    /// <summary>
    /// Builds a run from the stamped text. Information, Success and Concern get brush resources;
    /// any other type keeps the default foreground.
    /// </summary>
    public System.Windows.Documents.Inline ToInline()
    {
        var inline = new System.Windows.Documents.Run(Text);

        switch (Type)
        {
            case NotificationType.Information:
                inline.Foreground = ResourceExtensions.GetResource<System.Windows.Media.SolidColorBrush>("br_LogoBlue");
                break;
            case NotificationType.Success:
                inline.Foreground = ResourceExtensions.GetResource<System.Windows.Media.SolidColorBrush>("br_LogoGreen");
                break;
            case NotificationType.Concern:
                inline.Foreground = ResourceExtensions.GetResource<System.Windows.Media.SolidColorBrush>("br_LogoRed");
                break;
        }

        return inline;
    }
}
// ReSharper disable once CheckNamespace
internal class DonationViewModel : ViewModelBase
{
    /// <summary>
    /// The query is lazy, so each enumeration walks every enum value again and looks up its label
    /// from a resource key built from "_YandexMoneyPaymentType_" plus the value's name.
    /// </summary>
    private readonly IEnumerable<KeyValuePair<string, Ixrelio.Secure.YandexMoneyPaymentType>> _yandexMoneyPaymentTypes =
        Enum.GetValues(typeof(Ixrelio.Secure.YandexMoneyPaymentType))
            .Cast<Ixrelio.Secure.YandexMoneyPaymentType>()
            .Select(b => new KeyValuePair<string, Ixrelio.Secure.YandexMoneyPaymentType>(ResourceExtensions.GetResource("_YandexMoneyPaymentType_" + b.ToString()), b));

    public IEnumerable<KeyValuePair<string, Ixrelio.Secure.YandexMoneyPaymentType>> YandexMoneyPaymentTypes
    {
        get { return _yandexMoneyPaymentTypes; }
    }

    /// <summary>
    /// Until the view sets it, this is the default pair: a null label and the enum's zero value.
    /// </summary>
    private KeyValuePair<string, Ixrelio.Secure.YandexMoneyPaymentType> _selectedYandexMoneyPaymentType;

    public KeyValuePair<string, Ixrelio.Secure.YandexMoneyPaymentType> SelectedYandexMoneyPaymentType
    {
        get { return _selectedYandexMoneyPaymentType; }
        set
        {
            _selectedYandexMoneyPaymentType = value;
            RaisePropertyChanged("SelectedYandexMoneyPaymentType");
        }
    }

    /// <summary>
    /// Kept as a string because it binds to a text input; Donate parses it only when the command
    /// runs.
    /// </summary>
    private string _donationAmount = "500";

    public string DonationAmount
    {
        get { return _donationAmount; }
        set
        {
            _donationAmount = value;
            RaisePropertyChanged("DonationAmount");
        }
    }

    private readonly ICommand _donateCommand;

    public ICommand DonateCommand
    {
        get { return _donateCommand; }
    }

    private readonly UserSession _session;
    private readonly INotifier _notifier;

    public DonationViewModel()
    {
        _session = AppBootstrap.UserSession;
        _notifier = AppBootstrap.Messenger;
        _donateCommand = new RelayCommand(Donate);
    }

    /// <summary>
    /// int.TryParse is the only check: text such as "abc" shows a Concern notification and stops,
    /// while text such as "-5" parses and is passed on.
    /// </summary>
    private void Donate()
    {
        int totalSum;
        if (!int.TryParse(DonationAmount, out totalSum))
        {
            _notifier.Notify(ResourceExtensions.GetResource("_DonationValueInvalid"), NotificationType.Concern, 3d, null, false);
            return;
        }

        // When there is no signed-in user, the user ID argument is null.
        YandexDonationLauncher.Donate(SelectedYandexMoneyPaymentType.Value, totalSum, _session.User?.ID.ToString());
    }
}
// ReSharper disable once CheckNamespace
internal class AnswerDiffViewModel : ModelRemovalViewModel<Answer>
{
    private bool _isActionsDifferent;
    private bool _isConnectionsDifferent;

    public AnswerDiffViewModel(Answer model) : base(model) { }
    /// <summary>
    /// With a server copy, connections are compared with != and actions are compared element by
    /// element in order with the command action comparer. Without a server copy, both flags stay
    /// false.
    /// </summary>
    public AnswerDiffViewModel(Answer model, Answer serverModel) : base(model, serverModel)
    {
        if (ServerModel != null)
        {
            IsConnectionsDifferent = model.Connections != ServerModel.Connections;
            IsActionsDifferent = !model.ActionsArray.SequenceEqual(ServerModel.ActionsArray, CommandActionEqualityComparer.Instance);
        }

        // Pre-selects the entry when it has no server copy or differs from it. The single-argument
        // constructor does not set IsSelected.
        IsSelected = IsSomethingDifferent;
    }

    public bool IsActionsDifferent
    {
        get { return _isActionsDifferent; }
        set { _isActionsDifferent = value; }
    }
    public bool IsConnectionsDifferent
    {
        get { return _isConnectionsDifferent; }
        set { _isConnectionsDifferent = value; }
    }
    /// <summary>
    /// A missing server copy counts as a difference, so local-only answers always report true.
    /// </summary>
    public bool IsSomethingDifferent
    {
        get { return ServerModel == null || IsActionsDifferent || IsConnectionsDifferent; }
    }
}
// ReSharper disable once CheckNamespace
internal class CommandDiffViewModel : ModelRemovalViewModel<IxrelioCommand>
{
    /// <summary>
    /// Nothing in this class computes these flags. They start false and change only through the
    /// setters, which raise no change notification.
    /// </summary>
    private bool _isPhrasesDifferent;
    private bool _isActionsDifferent;
    private bool _isOrderDifferent;

    public CommandDiffViewModel(IxrelioCommand model) : base(model) { }
    public CommandDiffViewModel(IxrelioCommand model, IxrelioCommand serverModel) : base(model, serverModel) { }

    public bool IsPhrasesDifferent
    {
        get { return _isPhrasesDifferent; }
        set { _isPhrasesDifferent = value; }
    }
    public bool IsActionsDifferent
    {
        get { return _isActionsDifferent; }
        set { _isActionsDifferent = value; }
    }
    public bool IsOrderDifferent
    {
        get { return _isOrderDifferent; }
        set { _isOrderDifferent = value; }
    }

    /// <summary>
    /// True for a missing server copy; otherwise true only once a setter has set one of the flags.
    /// </summary>
    public bool IsSomethingDifferent
    {
        get { return ServerModel == null || IsPhrasesDifferent || IsActionsDifferent || IsOrderDifferent; }
    }
}
// ReSharper disable once CheckNamespace
public class FormatConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// Null returns null, except for the two connections keys, which still go to Format. A
    /// parameter that is not a string makes this cast throw outside Format's catch.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null && (parameter == null || (!((string)parameter).Equals("QuestionConnections") && !((string)parameter).Equals("AnswerConnections"))))
            return null;

        return Format(value, parameter);
    }

    /// <summary>
    /// Selects the output by the string key in parameter. A null key falls to default. Any cast or
    /// LINQ failure is logged at Extended level and turns into null.
    /// </summary>
    public static string Format(object value, object parameter)
    {

        try
        {
            switch ((string)parameter)
            {
                case "QuestionConnections":
                    // The count is the number of GUIDs that GetGuids finds in the connections
                    // string.
                    return $"{ResourceExtensions.GetResource("_ConnectionsToQuestions")}: {((string)value).GetGuids().Length}";
                case "AnswerConnections":
                    return $"{ResourceExtensions.GetResource("_ConnectionsToAnswers")}: {((string)value).GetGuids().Length}";
                case "Number":
                    // Turns a zero-based index into a one-based label: 0 becomes "1.".
                    var i = (int)value + 1;
                    return $"{i}.";
                case "QuestionValue":
                    // Spaces become non-breaking spaces (char 160) so the value does not wrap
                    // mid-phrase, and slashes become ",  ". For example, "a b/c" becomes "a" +
                    // NBSP + "b,  c".
                    return ((string)value).Replace(' ', System.Convert.ToChar(160)).Replace("/", ",  ");
                case "Phrases":
                    // Joins the phrases with ", ", so ["on","open"] becomes "on, open". An empty
                    // sequence makes Aggregate throw, which the catch turns into null.
                    return ((IEnumerable<string>)value).Aggregate((each, next) => $"{each}, {next}");
                case "Actions":
                    return CommandExtensions.JoinParameters((IEnumerable<CommandAction>)value);
                default:
                    // A value that is not a string throws here and comes back as null through the
                    // catch.
                    return (string)value;
            }
        }
        catch (Exception ex)
        {
            AppBootstrap.Logger.Log(ex, LogLevel.Extended);
            return null;
        }
    }

    /// <summary>
    /// One-way only: edits are never converted back.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return null;
    }
}

// ReSharper disable once CheckNamespace
public class OnServerConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// Uses the same null guard as FormatConverter so both converters agree on which null values
    /// still get formatted.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null && (parameter == null || (!((string)parameter).Equals("QuestionConnections") && !((string)parameter).Equals("AnswerConnections"))))
            return null;

        var converted = FormatConverter.Format(value, parameter);

        // Prefixes the localized "on server" label. A null from Format stays null, so a failed
        // format never shows the label alone.
        return converted == null ? null : $"{ResourceExtensions.GetResource("_OnServer")}: {converted}";

    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return null;
    }
}
