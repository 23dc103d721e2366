using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

internal static class PerformanceWatchdog
{
	public const string ServiceName = "IxrelioHandlerService";
	public const string PidPrefix = "PID:";
	public const string EmailPrefix = "EMAIL:";


	private static ArgumentPipe<string> argumentPipe;
	private static Process targetProcess;
	private static string email;

	// Profiler

	private static PerformanceCounter cpuCounter;
	private static PerformanceCounter memoryCounter;
	private static TaskCompletionSource<bool> startupSource;

	private static AppHost host;


	public static void Start(AppHost app)
	{
		// localization
		Bootstrap.InitializeLocalization();

		// check args
		string[] args = Environment.GetCommandLineArgs();

		if (args.Any(c => c == "-cpu"))
		{
			NotifyHighCpu(0);
		}
		else if (args.Any(c => c == "-memory"))
		{
			NotifyHighRam(0);
		}
		else
		{
			// check if already running instance of App exists
			EnsureSingleInstance();

			// Single instance
			argumentPipe = new ArgumentPipe<string>(ServiceName, OnArgument);

			// Profiling
			InitializeCounters();
			MonitorUsage();
		}

		host = app;
		host.Startup += OnStartup;
	}

	/// <summary>
	/// The program's end of the watchdog's pipe, served before the watchdog (-handler) starts: it
	/// sends this process's id, then the user's e-mail at each sign-in.
	/// </summary>
	public static IpcClient<string> Serve(UserSession session)
	{
		var pipe = new IpcClient<string>(ServiceName, null);
		pipe.Send(PidPrefix + Environment.ProcessId);
		session.LoadStateChanged += (sender, state) =>
		{
			if (state == AppLoadState.Loaded)
				pipe.Send(EmailPrefix + session.Email);
		};
		return pipe;
	}

	public static void Shutdown()
	{
		try
		{
			argumentPipe?.Dispose();
		}
		catch
		{
		}

		AppHost.Exit();
	}

	private static void MonitorUsage()
	{
		while (!MemoryPipe.Main.HaveAccess || isRunningCommand)
		{
			System.Threading.Thread.Sleep(1000);
			CheckUsage();
			if (startupSource != null) return;
		}

		Shutdown();
	}

	private static void OnStartup(object sender, StartupEventArgs e)
	{
		startupSource.TrySetResult(true);
	}

	private static void InitializeCounters()
	{
		try
		{
			cpuCounter = new PerformanceCounter("Process", "% Processor Time", "Ixrelio", true);
			cpuCounter.NextValue();
			memoryCounter = new PerformanceCounter("Process", "Private Bytes", "Ixrelio", true);
			memoryCounter.NextValue();
		}
		catch
		{
		}
	}

	private static void CheckUsage()
	{
		try
		{
			if (targetProcess == null || cpuCounter == null || memoryCounter == null || targetProcess.HasExited || (DateTime.Now - targetProcess.StartTime).TotalMinutes < 0.05) return;

			double memory = Math.Round(memoryCounter.NextValue() / 1024f / 1024f, 2);
			if (memory > 1024) NotifyHighRam(memory);

			double cpu = Math.Round(cpuCounter.NextValue() / Environment.ProcessorCount, 2);

			if (cpu > 60)
			{
				highCpuTicks++;
			}
			else
			{
				highCpuTicks = 0;
			}

			if (highCpuTicks > 30) NotifyHighCpu(cpu);
		}
		catch
		{
		}
	}

	private static async void NotifyHighRam(double megabytes)
	{
		startupSource = new TaskCompletionSource<bool>();
		await startupSource.Task;

		await ShowDialogAsync($"{ResourceExtensions.GetResource("_Handler_HighRamUsage")}: {megabytes}MB", CaptureKind.Dump);
	}

	private static async void NotifyHighCpu(double percent)
	{
		startupSource = new TaskCompletionSource<bool>();
		await startupSource.Task;

		await ShowDialogAsync($"{ResourceExtensions.GetResource("_Handler_HighCpuUsage")}: {percent}%", CaptureKind.EtwLog);
	}

	private static async Task ShowDialogAsync(string reason, CaptureKind kind)
	{
		DiagnosticCaptureHandler session = new DiagnosticCaptureHandler(reason, email, targetProcess, kind);
		await host.Dispatcher.InvokeAsync(() => new SessionWindow(session).ShowDialog()).Task;
		SetupManager.RestartApplication();
	}

	private static int highCpuTicks;
	private static bool isRunningCommand;

	private static void EnsureSingleInstance()
	{
		if (!MemoryPipe.Handler.Get().WaitOne(0, true)) Shutdown();
	}

	private static void OnArgument(string message)
	{
		try
		{
			if (message.StartsWith(PidPrefix))
			{
				AttachProcess(Convert.ToInt32(message.Replace(PidPrefix, "")));
			}
			else if (message.StartsWith(EmailPrefix))
			{
				email = message.Replace(EmailPrefix, "");
			}
			else
			{
				RunCommand(message);
			}
		}
		catch
		{
		}
	}

	private static void AttachProcess(int processId)
	{
		targetProcess = Process.GetProcessById(processId);
	}

	public static void RunCommand(string report)
	{
		isRunningCommand = true;
		CrashReporter.Send(report);
		isRunningCommand = false;
	}
}
