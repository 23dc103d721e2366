using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Jaldenex;
using NanoZip;

// ReSharper disable AssignNullToNotNullAttribute

internal class DiagnosticCaptureHandler : ViewModelBase
{
	private const string PerfViewFileName = "PerfView.exe";
	private const string PerfView64FileName = "PerfView64.exe";

	private readonly Process targetProcess;
	private readonly string capturePath;
	private readonly string archivePath;
	private readonly string profilerPath;
	private readonly string contactEmail;
	private readonly CaptureKind kind;

	private int sizeMb;

	private readonly string reasonText;
	public string Reason => reasonText;

	private string state;

	public string State
	{
		get => state;
		set
		{
			state = value;
			RaisePropertyChanged(nameof(State));
		}
	}

	private bool isStarted;

	public bool IsStarted
	{
		get => isStarted;
		set
		{
			isStarted = value;
			RaisePropertyChanged(nameof(IsStarted));
		}
	}

	// Profiling

	private bool IsProfilerAvailable()
	{
		FileInfo fileInfo = new FileInfo(profilerPath);
		return fileInfo.Exists && fileInfo.Length > 10;
	}

	// Commands

	private readonly System.Windows.Input.ICommand sendCommand;
	public System.Windows.Input.ICommand SendCommand => sendCommand;

	public System.Action OnSendEnded { get; set; }

	public DiagnosticCaptureHandler(string reason, string email, Process process, CaptureKind type)
	{
		reasonText = reason;
		targetProcess = process;
		contactEmail = email;
		kind = type;

		sendCommand = new RelayCommand(Send);

		switch (kind)
		{
			case CaptureKind.Dump:
				capturePath = Path.Combine(Path.GetTempPath(), "IxrelioDump.dmp");
				archivePath = Path.Combine(Path.GetTempPath(), "IxrelioDump.zip");
				return;

			case CaptureKind.EtwLog:
				capturePath = Path.Combine(Path.GetTempPath(), "IxrelioEtwLog.etl");
				archivePath = Path.Combine(Path.GetTempPath(), "IxrelioEtwLog.zip");
				profilerPath = Path.Combine(AppEnvironment.ResourcesFolder, AppEnvironment.Is64BitProcess ? PerfView64FileName : PerfViewFileName);
				return;

			default:
				throw new ArgumentOutOfRangeException("HandlerDialogType");
		}
	}

	private async void Send()
	{
		if (IsStarted) return;
		IsStarted = true;

		switch (kind)
		{
			case CaptureKind.EtwLog:

				// Profiling

				await PrepareAndCollectAsync();


				break;

			case CaptureKind.Dump:

				// Capturing

				State = ResourceExtensions.GetResource("_Handler_CreatingMemoryDump");
				await Task.Run(CreateDump);
				break;

			default:
				throw new ArgumentOutOfRangeException("HandlerDialogType");
		}

		// Size

		if (File.Exists(capturePath))
		{
			sizeMb = (int) (new FileInfo(capturePath).Length / 1024 / 1024);
			State = $"{ResourceExtensions.GetResource("_Handler_ArchivingMemoryDump")}: {sizeMb}MB";

			// Compressing

			await Task.Run(Compress);
		}

		// Size

		if (File.Exists(archivePath))
		{
			sizeMb = (int) (new FileInfo(archivePath).Length / 1024 / 1024);
			State = $"{ResourceExtensions.GetResource("_Handler_SendingArchiveToDeveloper")}: {sizeMb}MB";

			// Sending

			await UploadAsync();
		}

		await Task.Delay(2000);

		State = ResourceExtensions.GetResource("_Handler_Thanks");

		await Task.Delay(1000);

		Cleanup();
	}

	private async Task PrepareAndCollectAsync()
	{
		try
		{
			if (!IsProfilerAvailable())
			{
				State = ResourceExtensions.GetResource("_Handler_DownloadingProfilingTool");
				await Task.Run(DownloadProfiler);
			}

			if (IsProfilerAvailable())
			{
				State = ResourceExtensions.GetResource("_Handler_CollectingData");
				await CollectTraceAsync();
			}
		}
		catch (Exception)
		{
			State = ResourceExtensions.GetResource("_Error");
		}
	}

	private void DownloadProfiler()
	{
		try
		{
			string webClientAddress = $"{AppEnvironment.BaseUrl}Resources/{Path.GetFileNameWithoutExtension(PerfViewFileName)}.zip";

			byte[] bytes = new WebClientEx(3).DownloadData(webClientAddress);

			Zip.MultiDecompress(bytes, AppEnvironment.ResourcesFolder);
		}
		catch (Exception)
		{
			State = ResourceExtensions.GetResource("_ConnectionProblems");
		}
	}

	private async Task CollectTraceAsync()
	{
		try
		{
			Process profiler = Process.Start(new ProcessStartInfo
			{
				FileName = profilerPath,
				Arguments = $"collect \"{capturePath}\" -Zip:false -NoView -LogFile:Log.txt -MaxCollectSec:5 -NoNGenRundown -NoClrRundown",
				WorkingDirectory = Path.GetTempPath(),
				UseShellExecute = true,
				Verb = "runas"
			});
			await Task.Run(() => profiler.WaitForExit());
		}
		catch (Exception)
		{
			State = ResourceExtensions.GetResource("_Error");
		}
	}

	public void Cleanup()
	{
		Try.DeleteFile(capturePath);
		Try.DeleteFile(archivePath);
		Try.DeleteFile(Path.Combine(Path.GetTempPath(), "log.txt"));
		OnSendEnded?.Invoke();
	}

	private void CreateDump()
	{
		try
		{
			DumpWriter.WriteDump(targetProcess, capturePath, 2);
		}
		catch (Exception)
		{
			// A broken dump is not sent; Send goes on to its cleanup.
			Try.DeleteFile(capturePath);
			State = ResourceExtensions.GetResource("_Error");
		}
	}

	private void Compress()
	{
		try
		{
			Zip.Compress(capturePath, archivePath);
		}
		catch (Exception)
		{
			// A broken archive is not sent; Send goes on to its cleanup.
			Try.DeleteFile(archivePath);
			State = ResourceExtensions.GetResource("_Error");
		}
	}

	private async Task UploadAsync()
	{
		try
		{
			await Task.Run(Upload);
			State = ResourceExtensions.GetResource("_DataTransferCompleted");
		}
		catch (Exception)
		{
			State = ResourceExtensions.GetResource("_ConnectionProblems");
		}
	}

	private void Upload()
	{
		RequestHelper.PostMultipart($"{AppEnvironment.BaseUrl}UploadDump",
			new Dictionary<string, object>
			{
				{"reason", Reason}, {"deviceName", Environment.MachineName}, {"email", contactEmail},
				{"dump", new FormFile {FilePath = archivePath, Name = "Dump.zip", ContentType = "application/zip"}}
			});
	}
}
