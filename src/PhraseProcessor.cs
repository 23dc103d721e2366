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

    public void Initialize(INotifier b, PhraseMatcher c, params ITaskRunner[] d)
    {
        notifier = b;
        runners = d;
        matcher = c;
    }

    public void Save(PendingPhrase b)
    {
        b.CommandInfo.Phrase = b.Text;
        if (b.CommandInfo.CommandStatus == CommandStatus.ReceivedResponse)
        {
            b.CommandInfo.SetCommandStatus(CommandStatus.ReceivedPhrase);
        }

        if (b.IsFinal)
        {
            // Copied to a local so the null check and id compare use the same tuple.
            Tuple<Guid, string> last = this.lastHandled;
            if (last == null || last.Item1 != b.Id)
            {
                // A final "done" phrase ends the command: the notification stops typing, queued
                // phrases are dropped and this phrase is remembered so it is not handled again.
                if (matcher.Matches(b.Text))
                {
                    b.CommandInfo.Log(ResourceExtensions.GetResource("_CommandDone") + ": " + b.Text, NotificationType.Success, LogLevel.Normal);
                    IntentRequest c = GetNotification(b);
                    AppEnvironment.RunOnUiThread(delegate
                    {
                        c.Type = NotificationType.Normal;
                    }, DispatcherPriority.Normal);
                    queue.Clear();
                    lastHandled = new Tuple<Guid, string>(b.Id, b.Text);
                    return;
                }
                // When done phrases are configured, a final phrase that matches none is dropped,
                // not queued.
                if (matcher.HasMatchers)
                {
                    queue.Clear();
                    lastHandled = new Tuple<Guid, string>(b.Id, b.Text);
                    return;
                }
            }
        }

        // Repeats of a final phrase with the same id and text are ignored.
        if (lastHandled != null && lastHandled.Item1 == b.Id && lastHandled.Item2 == b.Text && b.IsFinal)
        {
            return;
        }

        b.CommandInfo.Notification = GetNotification(b);
        if (b.IsFinal)
        {
            // A caller waiting in LoadAsync gets the final phrase instead of the queue, and the
            // wait is cleared so the next phrase is queued again.
            if (pendingLoad != null)
            {
                pendingLoad.TrySetResult(b);
                pendingLoad = null;
            }
            else
            {
                queue.Enqueue(b);
            }
        }
    }

    private void HandleQueued(PendingPhrase b)
    {
        // Runners are tried in order and the first that returns true stops the rest; if none acts
        // the command is marked NothingDone.
        if (!runners.Any((ITaskRunner a) => a.Run(b, b.CommandInfo.Notification, false, null)))
        {
            b.CommandInfo.SetCommandStatus(CommandStatus.NothingDone);
        }

        lastHandled = new Tuple<Guid, string>(b.Id, b.Text);
    }

    private IntentRequest GetNotification(PendingPhrase b)
    {
        IntentRequest wE = currentNotification;
        // Partial phrases share one notification; each update adds a second to its duration, so
        // three partials give 3 + 2 = 5 seconds.
        if (wE == null)
        {
            IntentRequest result = notifier.Notify(b.Text, NotificationType.Typing, 3.0, null, false);
            currentNotification = result;
            wE = result;
        }
        else
        {
            wE.Text = b.Text;
            wE.Type = NotificationType.Typing;
            wE.DisplaySeconds += 1.0;
        }

        // After a final phrase the next phrase starts a new notification.
        if (b.IsFinal)
        {
            currentNotification = null;
        }

        return wE;
    }

    public Task<PendingPhrase> LoadAsync()
    {
        // Repeated calls before a phrase arrives share the same task.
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
