/*
 * Takes phrases as they arrive, copies their text into their session and into a shared typing
 * notification, and sends final ones on. A final phrase with a new Id stops at the matcher step,
 * and the queue is cleared, when the matcher accepts it or any matchers exist. Otherwise the final
 * phrase completes a waiting LoadAsync task or is queued for HandleQueued, which offers it to the
 * runners. lastHandled keeps the Id and text of the last phrase dealt with, so the same final
 * phrase is not processed twice. Initialize must run before Save.
 */
using Ixrelio.Common.Enums;
using Ixrelio.Secure;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

internal class PhraseProcessor : IStateStore
{
    private IntentRequest currentNotification;

    private ITaskRunner[] runners;

    private INotifier notifier;

    private PhraseMatcher matcher;

    private readonly AsyncQueue<PendingPhrase> queue;

    private Tuple<Guid, string> lastHandled;

    private TaskCompletionSource<PendingPhrase> pendingLoad;

    public PhraseProcessor()
    {
        queue = new AsyncQueue<PendingPhrase>(HandleQueued);
    }

    public void Initialize(INotifier notifier, PhraseMatcher matcher, params ITaskRunner[] runners)
    {
        this.notifier = notifier;
        this.runners = runners;
        this.matcher = matcher;
    }

    public void Save(PendingPhrase phrase)
    {
        phrase.CommandInfo.Phrase = phrase.Text;
        // A session in ReceivedResponse goes back to ReceivedPhrase. Other statuses are left
        // unchanged.
        if (phrase.CommandInfo.CommandStatus == CommandStatus.ReceivedResponse)
        {
            phrase.CommandInfo.SetCommandStatus(CommandStatus.ReceivedPhrase);
        }

        if (phrase.IsFinal)
        {
            Tuple<Guid, string> last = this.lastHandled;
            // The matcher checks run only when the final phrase's Id differs from the last handled
            // one. A repeat with the same Id falls through to the duplicate check below.
            if (last == null || last.Item1 != phrase.Id)
            {
                if (matcher.Matches(phrase.Text))
                {
                    phrase.CommandInfo.Log(ResourceExtensions.GetResource("_CommandDone") + ": " + phrase.Text, NotificationType.Success, LogLevel.Normal);
                    IntentRequest notification = GetNotification(phrase);
                    // GetNotification has just set the Type to Typing. It is reset to Normal here
                    // on the UI thread.
                    AppEnvironment.RunOnUiThread(delegate
                    {
                        notification.Type = NotificationType.Normal;
                    }, DispatcherPriority.Normal);
                    queue.Clear();
                    lastHandled = new Tuple<Guid, string>(phrase.Id, phrase.Text);
                    return;
                }
                if (matcher.HasMatchers)
                {
                    queue.Clear();
                    lastHandled = new Tuple<Guid, string>(phrase.Id, phrase.Text);
                    return;
                }
            }
        }

        // A final phrase whose Id and text both equal the last handled pair is dropped. Non-final
        // phrases always go on to update the notification.
        if (lastHandled != null && lastHandled.Item1 == phrase.Id && lastHandled.Item2 == phrase.Text && phrase.IsFinal)
        {
            return;
        }

        phrase.CommandInfo.Notification = GetNotification(phrase);
        if (phrase.IsFinal)
        {
            // A waiting LoadAsync caller takes the final phrase instead of the queue. Clearing the
            // source makes the next LoadAsync call create a new one.
            if (pendingLoad != null)
            {
                pendingLoad.TrySetResult(phrase);
                pendingLoad = null;
            }
            else
            {
                queue.Enqueue(phrase);
            }
        }
    }

    private void HandleQueued(PendingPhrase phrase)
    {
        // Any stops at the first runner that returns true. If no runner does, the session is
        // marked NothingDone.
        if (!runners.Any((ITaskRunner a) => a.Run(phrase, phrase.CommandInfo.Notification, false, null)))
        {
            phrase.CommandInfo.SetCommandStatus(CommandStatus.NothingDone);
        }

        lastHandled = new Tuple<Guid, string>(phrase.Id, phrase.Text);
    }

    /// <summary>
    /// Reuses one notification across the phrases of an utterance. The first phrase creates it with
    /// a 3-second display, and each later phrase updates its text and adds one second, so three
    /// partial phrases and a final one give 3, 4, 5 and 6 seconds. A final phrase detaches it so
    /// the next phrase starts a new one.
    /// </summary>
    private IntentRequest GetNotification(PendingPhrase phrase)
    {
        IntentRequest notification = currentNotification;
        if (notification == null)
        {
            IntentRequest result = notifier.Notify(phrase.Text, NotificationType.Typing, 3.0, null, false);
            currentNotification = result;
            notification = result;
        }
        else
        {
            notification.Text = phrase.Text;
            notification.Type = NotificationType.Typing;
            notification.DisplaySeconds += 1.0;
        }

        if (phrase.IsFinal)
        {
            currentNotification = null;
        }

        return notification;
    }

    /// <summary>
    /// Calls made before a final phrase arrives share one task. Reset drops the source without
    /// completing that task.
    /// </summary>
    public Task<PendingPhrase> LoadAsync()
    {
        if (pendingLoad == null)
        {
            pendingLoad = new TaskCompletionSource<PendingPhrase>();
        }

        return pendingLoad.Task;
    }

    public void Reset()
    {
        pendingLoad = null;
    }
}
