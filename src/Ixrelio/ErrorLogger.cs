/*
 * Turns unhandled exceptions into log files, uploads and restarts. Cc stores the crash-log sender,
 * the log folder and a file count, then hooks both the WPF dispatcher and the AppDomain
 * unhandled-exception events. Both hooks feed HandleException, which passes work to _Handle
 * through Global.DoAsync. _Handle first drops or reports known environment failures. It restarts
 * on a repeated crash head and shows notices for out-of-memory and full-disk errors. Any other
 * error is written to a .txt file in the folder and sent; for a terminating error the window is
 * also restarted. Before each write, old files are pruned so at most the given count remain.
 */
using Ixrelio.Common.Enums;
using Ixrelio.Lai;
using Jaldenex;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xaml;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixrelio
{
	class ErrorLogger
	{
		private static string _folder;
		private static int _dayCount;
		private const string extension3 = ".txt";
		private static string LastLog;
		private static Ajdarlekas _ajdarlekasCrash;
		/// <summary>
		/// Dispatcher exceptions carrying this COM error code are marked handled and dropped
		/// without any logging.
		/// </summary>
		private const int CLIPBRD_E_CANT_OPEN = unchecked((int)0x800401D0);

		/// <summary>
		/// Call this after the WPF Application exists, because the dispatcher hook is skipped when
		/// Application.Current is null. Each further call adds another handler to both events.
		/// </summary>
		public static void Cc(Ajdarlekas ajdarlekas, string folder, int dayCount)
		{
			_ajdarlekasCrash = ajdarlekas;
			_folder = folder;
			_dayCount = dayCount;
			HandleDispatcherUnhandledExceptionRegistration();
			HandleApplicationUnhandledExceptionRegistration();
		}

		private static void HandleApplicationUnhandledExceptionRegistration()
		{
			AppDomain currentDomain = AppDomain.CurrentDomain;
			if (currentDomain != null)
			{
				currentDomain.UnhandledException += delegate (object sender, UnhandledExceptionEventArgs args)
				{
					HandleException(args.ExceptionObject as Exception, args.IsTerminating);
				};
			}
		}

		private static void HandleDispatcherUnhandledExceptionRegistration()
		{
			Application current = Application.Current;
			if (current != null)
			{
				// Setting Handled keeps the application running after a UI-thread exception. The
				// AppDomain hook instead passes IsTerminating as the crashing flag.
				current.DispatcherUnhandledException += delegate (object sender, DispatcherUnhandledExceptionEventArgs args)
				{
					var com = args.Exception as COMException;
					if (com != null && com.ErrorCode == CLIPBRD_E_CANT_OPEN)
					{
						args.Handled = true;
						return;
					}
					HandleException(args.Exception, false);
					args.Handled = true;
				};
			}
		}

		private static void HandleException(Exception e, bool crashing)
		{
			// Handling is cleared as soon as Handle returns, so it only blocks exceptions raised
			// while that call is running.
			if (Handling)
				return;
			Handling = true;
			Handle(e, crashing);
			Handling = false;
		}

		private static bool Handling;

		private static void Handle(Exception e, bool crashing)
		{
			Global.DoAsync(() => _Handle(e, crashing), DispatcherPriority.Normal);
		}

		/// <summary>
		/// The order of checks matters: ignorable and known environment failures return before the
		/// duplicate check, so they never update LastLog.
		/// </summary>
		private static async void _Handle(Exception e, bool crashing)
		{
			var log = GetCrashLogHead(e, crashing);
			var s = e.ToString();
			if (s.Contains("ITaskbarList.HrInit"))
				return;

			// Assembly load failures are wrapped in an invocation or type-initializer exception
			// and mention a token or .dll. They become a localized notice, and no log is written.
			if (s.Contains("TargetInvocationException") || s.Contains("TypeInitializationException"))
			{
				if (s.Contains("FileNotFoundException") || s.Contains("FileLoadException") || s.Contains("DllNotFoundException"))
				{
					if (s.Contains("PublicKeyToken=") || s.Contains(".dll"))
					{
						var trans2 = Local.GetText("_NETFrameworkCorrupted");
						Commons.Notifier.ShowNotification(trans2, NotificationType.Error, 2, null);
						Commons.NotificationBar.ShowNotification(trans2, NotificationType.Error, 2, null);
						return;
					}
				}
			}
			if (e is COMException && s.Contains("DUCE.Channel.SyncFlush"))
			{
				MainWindow.Restart();
				return;
			}

			if (!string.IsNullOrWhiteSpace(log))
			{
				// LastLog holds only the previous crash head. If its first 100 characters match
				// this one, ShowCrashPage(null) writes nothing, because WriteToLocalFile ignores
				// blank text, and it only restarts.
				if (LastLog != null && LastLog.Take(100).SequenceEqual(log.Take(100)))
				{
					ShowCrashPage(null);
					return;
				}
				LastLog = log;
				// Head and body are added after LastLog is stored, so the next comparison starts
				// at the exception text rather than the machine header.
				log = GetLogHead() + log + GetCrashLogBody();
			}

			// The out-of-memory and disk-full branches show a notice, wait two seconds, then call
			// Restart or DCrash; their log is never written.
			if (e is OutOfMemoryException)
			{
				var trans2 = Local.GetText("_OutOfMemoryException");
				Commons.Notifier.ShowNotification(trans2, NotificationType.Error, 2, null);
				Commons.NotificationBar.ShowNotification(trans2, NotificationType.Error, 2, null);
				try
				{
					await Task.Delay(2000);
				}
				catch
				{
				}
				MainWindow.Restart();
			}
			else if (IsDiskIsFullException(e))
			{
				var trans2 = Local.GetText("_DiskIsFull");
				Commons.Notifier.ShowNotification(trans2, NotificationType.Error, 2, null);
				Commons.NotificationBar.ShowNotification(trans2, NotificationType.Error, 2, null);
				try
				{
					await Task.Delay(2000);
				}
				catch
				{
				}
				MainWindow.DCrash();
			}
			else if (!crashing)
			{
				// A non-terminating error is saved, sent and reported to the user while the
				// application keeps running.
				WriteToLocalFile(log);
				SendToLai(e);
			}
			else
			{
				// A terminating error is saved and sent, and then the window is restarted.
				ShowCrashPage(log);
			}
		}

		private static void SendToLai(Exception e)
		{
			try
			{
				Commons.Logger.Add(Local.GetText("_UnknownErrorOccuredAndSentToServer") + ": " + e, NotificationType.Error, LogPriority.Normal);
				Commons.Notifier.ShowNotification(Local.GetText("_UnknownErrorOccuredAndSentToServer"), NotificationType.Error, 10, null);
			}
			catch
			{
			}
		}

		private static void ShowCrashPage(string log)
		{
			WriteToLocalFile(log);
			MainWindow.Restart();
		}

		private static string GetCurrentFocusInfo()
		{
			try
			{
				var focs = FocusManager.GetFocusedElement(Global._MainWindow);
				if (focs != null)
				{
					var data = (focs as FrameworkElement)?.DataContext;
					if (data != null)
						return focs.GetType().Name + "(" + data.GetType().Name + ")";
					return focs.GetType().Name;
				}
			}
			catch
			{
			}
			return null;
		}

		private static string GetExecutionInfo()
		{
			try
			{
				var focusInfo = GetCurrentFocusInfo();
				var selectedTab = Commons.LeftBar.Device.State.SelectedTab;
				// Builds "email; SelectedTab: n(title); FocusedElement: type(data type)". The
				// email part is empty when no user is signed in, and any failure yields an empty
				// string.
				return (Commons.Auth.User != null ? (Commons.Auth.Email ?? "") : "") + "; SelectedTab: " + selectedTab + "(" + Local.GetText(MainPage.Instance.Tabs[selectedTab].Text) + ")" + (focusInfo == null ? "" : "; FocusedElement: " + focusInfo);
			}
			catch
			{
				return "";
			}
		}

		public static string GetLogHead()
		{
			try
			{
				// The header holds the version, user and machine names, then OS, bitness and core
				// count, then execution info, with newlines between the groups.
				return "*" + Global.VersionFull + "* " + Environment.UserName + " " + Environment.MachineName + Environment.NewLine + Environment.OSVersion.VersionString + " " + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + " " + Environment.ProcessorCount + " cores" + Environment.NewLine + GetExecutionInfo() + Environment.NewLine + Environment.NewLine;
			}
			catch
			{
				return "";
			}
		}

		private static string GetExceptionString(Exception e)
		{
			try
			{
				// XAML errors get their line and position placed in front of the normal exception
				// text.
				if (e is XamlException x)
				{
					return "Line: " + x.LineNumber + "; Position: " + x.LinePosition + "; " + e;
				}
			}
			catch
			{
			}
			return e.ToString();
		}

		public static string FormatExceptionHead(Exception e)
		{
			return GetLogHead() + GetCrashLogHead(e, false) + GetCrashLogBody();
		}

		private static string GetCrashLogHead(Exception e, bool crashing)
		{
			try
			{
				var result = (crashing ? "FATAL " : "") + GetExceptionString(e);
				// Walks the whole InnerException chain and appends each one under an "--Inner
				// Exception:" marker. A failure returns null, which _Handle treats as having no
				// log.
				while (e.InnerException != null)
				{
					e = e.InnerException;
					result += Environment.NewLine + Environment.NewLine + "--Inner Exception:" + Environment.NewLine + GetExceptionString(e);
				}
				return result;
			}
			catch
			{
				return null;
			}

		}

		private static string GetCrashLogBody()
		{
			try
			{
				var result = Environment.NewLine + "Log:" + Environment.NewLine;
				// Only the last 50 application log entries are appended.
				foreach (var item in Commons.Logger.Logs.TakeLast(50))
				{
					result += item.Text + Environment.NewLine;
				}
				return result;
			}
			catch
			{
				return "";
			}
		}

		private static void DeleteOldCrashLogFiles()
		{
			try
			{
				var logFiles = Directory.GetFiles(_folder).Where(x => x.EndsWith(extension3)).OrderBy(x => x).ToArray();
				// Keeps _dayCount - 1 files so the new file brings the total to _dayCount. With
				// _dayCount 5 and 7 .txt files, the first 3 in alphabetical order are deleted.
				if (logFiles.Length > _dayCount - 1)
				{
					for (var i = 0; i < logFiles.Length - _dayCount + 1; i++)
					{
						Try.DeleteFile(logFiles[i]);
					}
				}
			}
			catch
			{
			}
		}

		private static void WriteToLocalFile(string log)
		{
			if (string.IsNullOrWhiteSpace(log))
				return;
			// Pruning runs before writing so the new file is never a deletion candidate; the same
			// text is then uploaded.
			DeleteOldCrashLogFiles();
			WriteLogToFile(log);
			SendLog(log);
		}

		private static void WriteLogToFile(string log)
		{
			if (log == null)
				return;
			try
			{
				var assemblyName = Assembly.GetExecutingAssembly().GetName();
				// The name joins the assembly name, "Crash.", the assembly version and the current
				// time via ToFileName. It ends in .txt so the pruning step finds it.
				var name = assemblyName.Name + "Crash." + assemblyName.Version + "." + DateTime.Now.ToFileName() + extension3;
				File.WriteAllText(Path.Combine(_folder, name), log);
			}
			catch
			{
			}
		}

		private static void SendLog(string log)
		{
			try
			{
				// Blocks until the upload finishes. Any failure, including a null sender when Cc
				// was never called, is swallowed.
				_ajdarlekasCrash.SendCrashLog(log).Wait();
			}
			catch
			{
			}
		}

		static bool IsDiskIsFullException(Exception exception)
		{
			// Two HResult values are treated as a full disk; other IO errors go on to ordinary
			// logging.
			return exception.HResult == unchecked((int)0x80070027) || exception.HResult == unchecked((int)0x80070070);
		}
	}
}
