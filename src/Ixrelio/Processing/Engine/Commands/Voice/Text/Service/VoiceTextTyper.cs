/*
 * Decides whether a recognized phrase is typed as text and, if so, reshapes and delivers it. Run
 * gates each phrase by settings, the active process and the configured typing mode. In the keyword
 * modes, matching may strip a start or end keyword or substitute the text held by a pending
 * request. BuildTypedText then applies replacement rules, number collapsing, capitalization and
 * pause-based punctuation, and SendText types the result or places it on the clipboard. A
 * stopwatch driven by dispatcher state events supplies the pause length, while PreviousText,
 * StartKeywordMatched and IsContinuation carry state between phrases. DelegateVariable exposes a
 * key whose value a delegate computes on every read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.Speech.Recognition;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Ixrelio.Secure;
using Jaldenex;

namespace Ixrelio.Processing.Engine.Commands.Voice.Text.Service {
  class VoiceTextTyper : ITaskRunner {
    private readonly Stopwatch _stopwatch = new Stopwatch();
    /// <summary>
    /// The last text produced by BuildTypedText. It drives capitalization and punctuation of the
    /// next phrase and is shown in the step description.
    /// </summary>
    public string PreviousText = "";
    /// <summary>
    /// Set once a leading keyword is heard. While it stays true, TryMatchLeadingKeyword lets every
    /// phrase through without a keyword; only setting IsContinuation to true clears it.
    /// </summary>
    public bool StartKeywordMatched;
    bool _isContinuation;
    CommandDispatcher _dispatcher;
    SettingsManager _settings;
    SessionStatisticsReporter _statistics;
    /// <summary> Pending request whose text waits for the end keyword. </summary>
    IntentRequest _request;

    /// <summary>
    /// Setting true also resets StartKeywordMatched, so leading-keyword mode needs the keyword
    /// again. Setting false, as SendText does, leaves StartKeywordMatched as it is.
    /// </summary>
    public bool IsContinuation {
      get { return _isContinuation; }
      set {
        _isContinuation = value;
        if (value) {
          StartKeywordMatched = false;
        }
      }
    }

    /// <summary>
    /// Must run before Run or SendText, because both read _settings and _statistics without null
    /// checks.
    /// </summary>
    internal void Initialize(CommandDispatcher dispatcher, SettingsManager settings,
      SessionStatisticsReporter statistics) {
      _dispatcher = dispatcher; _settings = settings; _statistics = statistics;
      _dispatcher.StateChanged += RecognitionStateChanged;
    }
    /// <summary>
    /// The stopwatch runs only while no speech is being prepared or recorded, measuring silence
    /// between phrases rather than wall time.
    /// </summary>
    private void RecognitionStateChanged(object sender, ProgressEventArgs e) {
      if (e != ProgressEventArgs.Recording && e != ProgressEventArgs.Preparing) {
        _stopwatch.Start();
      } else {
        _stopwatch.Stop();
      }
    }
    /// <summary>
    /// Returns whether to typing. If return true - typing. If return
    /// false - standard processing.
    /// </summary>
    public bool Run(PendingPhrase phrase, IntentRequest request, bool commandFailed = false,
      List<StaticVariable> staticVariables = null) {
      string text = phrase.Text;
      // Read before the reset below, so this is the pause since the previous typed phrase, counted
      // only outside recording and preparing states.
      long milliseconds = _stopwatch.ElapsedMilliseconds;
      phrase.CommandInfo.Log(_settings.Recognition.RecognitionService.GetName() + " " +
        ResourceExtensions.GetResource("_UnderstoodText") + ": <" + text + ">.",
        NotificationType.Info, LogLevel.Normal);
      if (!_settings.Speech.IsVoiceDialingEnabled) {
        phrase.CommandInfo.Log("Text typing is disabled in settings", NotificationType.Info,
          LogLevel.Normal);
        return false;
      }
      if (IsDialingRestricted()) {
        phrase.CommandInfo.Log(ResourceExtensions.GetResource("_ExecutionRestricted") +
          ": " + ActiveProcessInfo.ProcessName, NotificationType.Error, LogLevel.Normal);
        phrase.CommandInfo.SetCommandStatus(CommandStatus.SettingsConditionsFailed);
        return false;
      }
      // The setting is stored as an int and compared against the enum values. Any other mode skips
      // keyword and program checks entirely.
      switch (_settings.Speech.TextTypingMode) {
        case (int)TextTypingMode.StartedOnlyKeyword:
          if (!TryMatchLeadingKeyword(ref text, phrase.CommandInfo)) {
            phrase.CommandInfo.SetCommandStatus(CommandStatus.SettingsConditionsFailed);
            return false;
          } break;
        case (int)TextTypingMode.WordEntry:
          if (!TryMatchTrailingKeyword(ref text, request, phrase.CommandInfo)) {
            phrase.CommandInfo.SetCommandStatus(CommandStatus.SettingsConditionsFailed);
            return false;
          } break;
        case (int)TextTypingMode.OnlyInPrograms:
          // TypingPrograms is slash-separated, and typing proceeds if any entry matches the active
          // window.
          if (!_settings.Speech.TypingPrograms.Split(new[] { "/" }).Any(ActiveProcessInfo.
            CheckIfTargetWindowIsActive)) {
            phrase.CommandInfo.Log(ResourceExtensions.GetResource("_ExecutionRestricted"),
              NotificationType.Warning, LogLevel.Normal);
            phrase.CommandInfo.SetCommandStatus(CommandStatus.SettingsConditionsFailed);
            return false;
          } break;
      }
      // Restarting here makes the next phrase's pause count from this typing. The state handler
      // then pauses the clock during recording.
      _stopwatch.Reset();
      _stopwatch.Start();
      var insertionResult = BuildTypedText(text, milliseconds, phrase.CommandInfo);
      string typingMessage = String.IsNullOrWhiteSpace(insertionResult.Item2) ? "" :
        "(" + insertionResult.Item2 + ")";
      phrase.CommandInfo.Log(ResourceExtensions.GetResource("_TypingText") + ": \"" +
        insertionResult.Item1 + "\" " + typingMessage, NotificationType.Trace, LogLevel.Normal);
      SendText(insertionResult.Item1);
      phrase.CommandInfo.SetCommandStatus(CommandStatus.TextTyped);
      return true;
    }
    
    /// <summary>
    /// Trailing-keyword mode. Example with keywords "done/end": "hello world done" becomes "hello
    /// world", since Substring(0, 16 - 4 - 1) leaves 11 characters. A lone "done" types the pending
    /// request's text, or returns false when nothing is pending or it has expired. Text with no
    /// keyword becomes the new pending request, which returns false and gains 5 more display
    /// seconds.
    /// </summary>
    public bool TryMatchTrailingKeyword(ref string text, IntentRequest request,
      RecordingSession session) {
      if (_settings.Speech.TypingKeywords.IsVoid()) {
        return true;
      }
      // Each slash-separated keyword is expanded into its variations, and the first variation that
      // matches in any branch decides the result.
      foreach (string keyword in _settings.Speech.TypingKeywords.Split(
        new[] { "/" }).SelectMany(WordVariationStore.ExpandWordVariations)) {
        if (text.Equals(keyword, StringComparison.OrdinalIgnoreCase)) {//keyword
          if (_request == null || _request.IsExpired) {
            return false;//canceled
          } else {
            text = _request.Text; return true;
          }
        } else if (text.EndsWith(" " + keyword, StringComparison.OrdinalIgnoreCase)) {//complete
          text = text.Substring(0, text.Length - keyword.Length - 1); return true;
        } else if (text.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)
          && text.Length == keyword.Length + 1) {
          if (_request == null || _request.IsExpired) {
            return false;//canceled
          }
          string result = _request.Text;//old remaining input
          string keywordTruncated = text;
          this._request = request;
          // The new request's Text is assigned on the UI thread.
          AppEnvironment.RunOnUiThread(
            () => _request.Text = keywordTruncated.Substring(keyword.Length),
            DispatcherPriority.Normal);
          _request.DisplaySeconds += 5d;
          text = result; return true;
        }
      }
      this._request = request;
      _request.DisplaySeconds += 5d;
      session.Log(ResourceExtensions.GetResource("_TextNotEndsWithKeyword") + " " +
        _settings.Speech.TypingKeywords, NotificationType.Warning, LogLevel.Normal);
      return false;
    }
    /// <summary>
    /// True only when restrictions are enabled and the active process name equals an entry in the
    /// slash-separated list, compared case-insensitively.
    /// </summary>
    public bool IsDialingRestricted() {
      return _settings.User.IsVoiceDialingRestrictionsEnabled &&
        _settings.User.VoiceDialingRestrictions.Split(new[] { "/" }).Any(item =>
          item.Equals((ActiveProcessInfo.ProcessName), StringComparison.OrdinalIgnoreCase));
    }
    /// <summary>
    /// Leading-keyword mode. With keyword "type", "type hello" becomes "hello", and "typex" becomes
    /// "x". A lone "type" arms StartKeywordMatched but returns false, so that phrase itself is not
    /// typed.
    /// </summary>
    public bool TryMatchLeadingKeyword(ref string text, RecordingSession session) {
      if (_settings.Speech.TypingKeywords.IsVoid() || StartKeywordMatched) {
        return true;
      }
      foreach (string keyword in _settings.Speech.TypingKeywords.Split(new[] { "/" })) {
        if (text.Equals(keyword, StringComparison.OrdinalIgnoreCase)) {
          StartKeywordMatched = true;
          return false;
        } else if (text.StartsWith(keyword + " ", StringComparison.OrdinalIgnoreCase)) {//entirely
          text = text.Substring(keyword.Length + 1);
          StartKeywordMatched = true;
          return true;
        } else if (text.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)
          && text.Length == keyword.Length + 1) {//first part
          text = text.Substring(keyword.Length);
          StartKeywordMatched = true;
          return true;
        }
      }
      session.Log(ResourceExtensions.GetResource("_TextNotStartsWithKeyword") + " " +
        _settings.Speech.TypingKeywords, NotificationType.Warning, LogLevel.Normal);
      return false;
    }
    /// <summary>
    /// Counts the characters and clears IsContinuation before delivery. Delivery either simulates
    /// keystrokes or only replaces the clipboard contents, depending on the user setting.
    /// </summary>
    public void SendText(string text) {
      _statistics.AddTextDictated(text.Length);
      IsContinuation = false;
      if (_settings.User.IsKeyboardInputEnabled) {
        InputSimulator.InputText(text);
      } else {
        ClipboardAccess.SetText(text);
      }
    }
    /// <summary> Transforms the recognized text before typing (replacement rules,
    /// capitalization, pause-based punctuation, forced case) and returns it together
    /// with a description of the applied steps. </summary>
    internal Tuple<string, string> BuildTypedText(string text,
      long milliseconds, RecordingSession session) {
      try {
        // The builder holds only the human-readable step description logged by Run. The typed text
        // lives in text.
        StringBuilder builder = new StringBuilder(100);
        if (!string.IsNullOrWhiteSpace(PreviousText)) {
          StringBuilderExtensions.AppendAll(builder, new[] {
            ResourceExtensions.GetResource("_PreviousPaste"), ": \"", PreviousText, "\"" });
        }
        AppendSeparated(builder, ResourceExtensions.GetResource("_WaitingTime"),
          ": " + milliseconds.ToString(), " ", ResourceExtensions.GetResource("_Ms"));
        // The first rule, in enabled packs, whose Word equals the text exactly (ordinal,
        // case-sensitive) replaces the whole text. At most one rule applies.
        foreach (Rule rule in _settings.Data.Packs.Where(item => item.
          IsEnabled).SelectMany(item => item.Rules).Where(item => String.Equals(item.
            Word, text))) {
          text = rule.Replacement;
          break;
        }
        // Numbers skip all further shaping, and PreviousText is left unchanged. "3 14" becomes
        // "314", and "3,5" parses as 3.5 but is returned as "3,5".
        if (double.TryParse(text.Replace(" ", "").Replace(",", "."), NumberStyles.Any,
          CultureInfo.InvariantCulture, out _)) {
          return new Tuple<string, string>(text.Replace(" ", ""), "");
        }
        bool isSelectedSeparator = false;
        if (text.Length > 1) {//from 2+ chars
          // && binds tighter than ||. The first letter is raised either after a pause of at least
          // 2000 ms with automatic orthography on, or when PreviousText ends a sentence without a
          // trailing connector. Otherwise it is lowered.
          if (_settings.TextTyping.IsAutomaticOrphographyEnabled &&
            milliseconds >= 2000 || PunctuationRules.IsSentenceEnd(PreviousText) &&
            !PunctuationRules.EndsWithConnector(PreviousText)) {
            AppendSeparated(builder, ResourceExtensions.GetResource("_TypingUpperFirstChar"));
            text = char.ToUpper(text[0]) + text.Substring(1);
          } else {
            text = char.ToLower(text[0]) + text.Substring(1);
          }
          if (!IsContinuation && PunctuationRules.IsWordWithoutEdgePunctuation(PreviousText) &&
            PunctuationRules.IsWord(text) && _settings.TextTyping.IsAutomaticOrphographyEnabled) {
            // Example: PreviousText "hello", text "world", 800 ms gives ", world". At 2500 ms it
            // gives ". World". Under 500 ms no separator is chosen here.
            if (milliseconds >= 500 && milliseconds < 2000) {
              AppendSeparated(builder, ResourceExtensions.GetResource("_ComaWaitTime"));
              isSelectedSeparator = true;
              text = ", " + text;
            } else if (milliseconds >= 2000) {
              AppendSeparated(builder, ResourceExtensions.GetResource("_DotWaitTime"));
              isSelectedSeparator = true;
              text = ". " + char.ToUpper(text[0]) + text.Substring(1);
            }
          }
        }
        // IsWord is checked on the already modified text. A space is added only when no comma or
        // period prefix was chosen.
        if (!IsContinuation && PunctuationRules.IsWord(text) && !isSelectedSeparator) {
          AppendSeparated(builder, ResourceExtensions.GetResource("_SpaceBeforeSeparator"));
          text = " " + text;
        }
        if (_settings.TextTyping.IsForceUpperCase) {
          text = text.ToUpper();
        } else if (_settings.TextTyping.IsForceLowerCase) {
          text = text.ToLower();
        }
        // PreviousText stores the final form, including any replacement rule result and forced
        // case.
        this.PreviousText = text; //after custom replace
        if (PreviousText.EndsWith("?")) {
          // A trailing question mark collapses PreviousText to just "?", so the next phrase's
          // checks see only that mark.
          PreviousText = "?";
        }
        return new Tuple<string, string>(text, builder.ToString());
      } catch (Exception exception) {
        session.Log(exception, LogLevel.Normal);
        return new Tuple<string, string>(text, "");
      }
    }
    /// <summary>
    /// Joins description fragments with ", ", with no separator before the first one.
    /// </summary>
    private void AppendSeparated(StringBuilder builder, params string[] parts) {
      if (builder.Length > 0) {
        builder.Append(", ");
      }
      foreach (string part in parts) {
        builder.Append(part);
      }
    }
  }
  /// <summary>
  /// Value invokes the delegate on every read, so it reflects current state. Description stays null
  /// when the two-argument constructor is used.
  /// </summary>
  class DelegateVariable : IVariable {
    private readonly Func<string> _function;
    private readonly string _key;
    private readonly string _description;
    public string Key => _key;
    public string Value => _function();
    public string Description => _description;
    public DelegateVariable(string key, Func<string> function) {
      _key = key;
      _function = function;
    }
    public DelegateVariable(string key, Func<string> function, string description) :
      this(key, function) {
      _description = description;
    }
  }
}
