using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;

/// <summary>
/// Text access to the system clipboard from any thread. The clipboard needs an STA thread, so
/// calls from other threads run on a short-lived STA thread and wait for it. Failures such as a
/// clipboard held open by another program are thrown to the caller.
/// </summary>
internal static class ClipboardAccess
{
    /// <summary>
    /// The clipboard text, or null when the clipboard holds no text.
    /// </summary>
    public static string GetText()
    {
        return RunOnSta(() => Clipboard.ContainsText() ? Clipboard.GetText() : null);
    }

    /// <summary>
    /// Replaces the clipboard content with the text; null is stored as an empty text.
    /// </summary>
    public static void SetText(string text)
    {
        RunOnSta(() =>
        {
            Clipboard.SetText(text ?? string.Empty);
            return true;
        });
    }

    private static T RunOnSta<T>(Func<T> action)
    {
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
        {
            return action();
        }

        T result = default(T);
        Exception error = null;

        var thread = new Thread(() =>
        {
            try
            {
                result = action();
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        thread.TrySetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        thread.Join();

        if (error != null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }

        return result;
    }
}
