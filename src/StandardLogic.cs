/*
 * Holds three independent helpers and a view model. PhraseMatcher decides whether a string
 * matches, first through predicate functions and then through case-insensitive phrase entries
 * whose condition must also hold. BackupFileManager compresses one file into timestamped .ixrelio
 * archives in a folder, pruning the entries that sort first, and restores from an archive or from
 * a plain copy. SpeechLevelViewModel polls CommandDispatcher every 100 ms on a DispatcherTimer and
 * republishes its levels and state as change-notifying properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixrelio.Common;
using System.Windows.Media;
using System.Windows.Threading;
using Jaldenex;
using System.IO;
using NanoZip;
// ReSharper disable VirtualMemberCallInConstructor
// ReSharper disable UnusedMember.Local

class PhraseMatcher
{
    /// <summary>
    /// Phrase entries, consulted only after every function matcher has returned false.
    /// </summary>
    private readonly List<PhraseCheck> PhraseCheckFuncList = new List<PhraseCheck>();

    /// <summary>
    /// List of functions to execute if you want to use advance checking than just a phrase
    /// </summary>
    private readonly List<Func<string, bool>> FunctionCheckFuncList = new List<Func<string, bool>>();


    /// <summary>
    /// Duplicates are kept; a delegate added twice stays until it is removed twice.
    /// </summary>
    public void AddMatcher(Func<string, bool> matcher)
    {
        try
        {
            FunctionCheckFuncList.Add(matcher);
        }
        catch { }
    }


    /// <summary>
    /// Removes the first equal delegate, so pass the same delegate instance that was added; an
    /// absent one is ignored.
    /// </summary>
    public void RemoveMatcher(Func<string, bool> matcher)
    {
        try
        {
            FunctionCheckFuncList.Remove(matcher);
        }
        catch { }
    }



    public void AddPhrase(PhraseCheck phrase)
    {
        try
        {
            PhraseCheckFuncList.Add(phrase);
        }
        catch { }
    }


    public void RemovePhrase(PhraseCheck phrase)
    {
        try
        {
            PhraseCheckFuncList.Remove(phrase);
        }
        catch { }
    }


    /// <summary>
    /// Counts only function matchers; phrase entries never make this true.
    /// </summary>
    public bool HasMatchers
    {
        get { return FunctionCheckFuncList.Any(); }
    }

    /// <summary>
    /// E.g. with an entry for "Open" whose Check returns true, Matches("open") is true. An
    /// exception from a matcher, a Check or a null Phrase makes the whole call return false, even
    /// when a later entry would have matched.
    /// </summary>
    public bool Matches(string phrase)
    {
        try
        {
            //Check these first as this is a quick check
            if (FunctionCheckFuncList.Any(a => a(phrase)))
                return true;

            // Check runs only for entries whose text already compared equal, so other conditions
            // are never evaluated.
            return PhraseCheckFuncList.Any(a => a.Phrase.Equals(phrase, StringComparison.OrdinalIgnoreCase) && a.Check());
        }
        catch
        {
            return false;
        }
    }

}

/// <summary>
/// Pairs a phrase with a condition; PhraseMatcher counts the phrase as matching only while the
/// condition returns true.
/// </summary>
internal class PhraseCheck
{
    private readonly string _phrase;
    private readonly Func<bool> _needsToBeRunningFunc;

    public string Phrase
    {
        get { return _phrase; }
    }

    public Func<bool> Check
    {
        get { return _needsToBeRunningFunc; }
    }

    public PhraseCheck(string phrase, Func<bool> func)
    {
        _phrase = phrase;
        _needsToBeRunningFunc = func;
    }
}

class BackupFileManager
{
    public const string BackupExtension = ".ixrelio";

    private readonly int _maxBackupsCount;
    private readonly string _backupFilePath;
    private readonly string _backupFolder;


    public string BackupFolder
    {
        get { return _backupFolder; }
    }

    public BackupFileManager(string backupFolderPath, string backupFilePath, int maxBackupsCount)
    {
        _maxBackupsCount = maxBackupsCount;
        _backupFilePath = backupFilePath;
        _backupFolder = backupFolderPath;
    }

    /// <summary>
    /// Sorts every file in BackupFolder by name, whatever its extension, and deletes those that
    /// sort first until maxBackupsCount - 1 remain. This leaves room for the archive that Backup
    /// adds next. E.g. a limit of 5 with 7 files deletes the first 3. Oldest-first depends on the
    /// timestamp in the name sorting correctly.
    /// </summary>
    public void DeleteOldBackups()
    {
        try
        {
            string[] files =
                Directory.GetFiles(BackupFolder)
                    .OrderBy(o => o)
                    .ToArray();

            if (files.Length > _maxBackupsCount - 1)
            {
                for (int i = 0; i < files.Length - (_maxBackupsCount - 1); i++)
                {
                    Try.DeleteFile(files[i]);
                }
            }
        }
        catch { }

    }

    public void Backup()
    {
        // Pruning runs before compressing, and both steps swallow their failures, so Backup never
        // throws to the caller.
        DeleteOldBackups();
        try
        {
            Zip.Compress(_backupFilePath, CreateBackupPath());
        }
        catch
        { }
    }

    /// <summary>
    /// A failure is thrown to the caller, which reports that the restore failed.
    /// </summary>
    public void Restore(string fileName)
    {
        // Archives made by Backup are decompressed over the target; any other file is copied over
        // it, overwriting.
        if (fileName.EndsWith(BackupExtension))
        {
            Zip.Decompress(fileName, _backupFilePath);
        }
        else
        {
            File.Copy(fileName, _backupFilePath, true);
        }
    }

    public string CreateBackupPath()
    {
        // e.g. settings.json gives "settings_<timestamp>.ixrelio"; the name sorts by time only if
        // ToFileName yields sortable text.
        string fileName = Path.GetFileNameWithoutExtension(_backupFilePath) + "_" + DateTime.Now.ToFileName() + BackupExtension;
        return Path.Combine(BackupFolder, fileName);
    }
}

internal class SpeechLevelViewModel : Jaldenex.ViewModelBase
{
    private readonly CommandDispatcher _dispatcher;
    private double _microphoneLevel;
    private double _speakersLevel;
    private bool _isSpeakersTooLoud;
    private double _silenceLevel;
    private double _thresholdLevel;
    private readonly DispatcherTimer _timer;
    private ProgressEventArgs _speechState;
    public SpeechLevelViewModel()
    {
        _dispatcher = AppBootstrap.CommandDispatcher;
        // Polling starts at construction; the dispatcher is captured once here.
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        _timer.Tick += DispatcherTimerTick;
        _timer.Start();
    }
    /// <summary>
    /// Pauses or resumes polling without unhooking the handler, unlike CleanUp.
    /// </summary>
    public void SetTimerEnabled(bool enabled)
    {
        _timer.IsEnabled = enabled;
    }

    void DispatcherTimerTick(object sender, EventArgs e)
    {
        // Assigning through the properties means notifications are raised only for values that
        // changed since the last tick.
        MicrophoneLevel = _dispatcher.MicrophoneLevel;
        SpeakersLevel = _dispatcher.SpeakersLevel;
        SpeechState = _dispatcher.SpeechState;
        SilenceLevel = _dispatcher.SilenceLevel;
        // The threshold sits SpeechMargin above whichever of the microphone or silence level is higher.
        ThresholdLevel = Math.Max(MicrophoneLevel, SilenceLevel) + _dispatcher.SpeechMargin;
    }

    /// <summary>
    /// Unhooks and stops the timer so the dispatcher is no longer polled once the view model is
    /// discarded.
    /// </summary>
    public override void CleanUp()
    {
        _timer.Tick -= DispatcherTimerTick;
        _timer.Stop();

        base.CleanUp();
    }

    public bool IsSpeakersTooLoud
    {
        get { return _isSpeakersTooLoud; }
        set
        {
            // The equality guard stops ToolTip from being re-notified on every tick.
            if (_isSpeakersTooLoud == value)
                return;

            _isSpeakersTooLoud = value;
            RaisePropertyChanged("IsSpeakersTooLoud", "ToolTip");
        }
    }
    public string ToolTip
    {
        get
        {
            return ResourceExtensions.GetResource(IsSpeakersTooLoud ? "_Settings_Tooltip_TooLoud" : "_Settings_Tooltip_NoiseProgress");
        }
    }


    public ProgressEventArgs SpeechState
    {
        get { return _speechState; }
        set
        {
            // Compared with ==, so a new value that compares equal raises no StateBrush change.
            if (_speechState == value)
                return;

            _speechState = value;
            RaisePropertyChangedExplicit("StateBrush");
        }
    }


    public SolidColorBrush StateBrush
    {
        get { return StateBrushes.GetStateBrush(SpeechState); }
    }

    public double SpeakersLevel
    {
        get { return _speakersLevel; }
        set
        {
            if (_speakersLevel == value)
                return;

            _speakersLevel = value;
            // Exceeding SpeakersLimit marks the speakers as too loud, which switches the tooltip text.
            IsSpeakersTooLoud = _speakersLevel > _dispatcher.SpeakersLimit;
            RaisePropertyChanged("SpeakersLevel");
        }
    }


    public double ThresholdLevel
    {
        get { return _thresholdLevel; }
        set
        {
            if (_thresholdLevel == value)
                return;

            _thresholdLevel = value;
            RaisePropertyChanged("ThresholdLevel");
        }
    }

    public double SilenceLevel
    {
        get { return _silenceLevel; }
        set
        {
            if (_silenceLevel == value)
                return;

            _silenceLevel = value;
            RaisePropertyChanged("SilenceLevel");
        }
    }


    public double MicrophoneLevel
    {
        get { return _microphoneLevel; }
        set
        {
            if (_microphoneLevel == value)
                return;

            _microphoneLevel = value;
            RaisePropertyChanged("MicrophoneLevel", "MicrophoneLevelString");
        }
    }
    public string MicrophoneLevelString
    {
        // Rounded to one decimal with current-culture formatting, e.g. 0.46 becomes 0.5. It
        // refreshes because MicrophoneLevel's setter raises both names.
        get { return Math.Round(MicrophoneLevel, 1).ToString(); }
    }
}
