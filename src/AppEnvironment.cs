using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Ixrelio.Common.Enums;

///<summary>Инициализация</summary>
internal static class AppEnvironment
{
    /// <summary>Сайт продукта</summary>
    public const string ProductSiteUrl = "http://voice-assistant.example/";
    ///<summary>Адрес локального сайта</summary>
    public const string LocalSiteUrl = "http://localhost:53875/";
    ///<summary>Адрес сервера</summary>
    public const string ServerUrl = "http://203.0.113.10/";
    /// <summary>Ключ запуска на удаление</summary>
    public const string UninstallArgument = "-uninstall";
    public const string HandlerArgument = "-handler";
    public const string CpuArgument = "-cpu";
    public const string MemoryArgument = "-memory";
    public const string HooksArgument = "-hooks";
    public const string LocalSiteArgument = "-localSite";
    public const string LogArgument = "-log";
    public const string RestartedArgument = "-restarted";
    public const string PhraseArgument = "-phrase";
    /// <summary>Полный путь к исполняемому файлу</summary>
    private static string executablePath;
    /// <summary>Рабочий каталог</summary>
    private static string installFolder;
    /// <summary>Базовый каталог с данными программы</summary>
    private static string dataFolder;
    /// <summary>Каталог кэширования данных браузера</summary>
    private static string browserFolder;
    /// <summary>Версия программы</summary>
    private static string version;
    /// <summary>Каталог отчетов об ошибках</summary>
    private static string crashReportsFolder;
    /// <summary>Каталог сохранения резервных копий</summary>
    private static string saveBackupsFolder;
    /// <summary>Каталог графических образов</summary>
    private static string imagesFolder;
    /// <summary>Каталог звуков</summary>
    private static string soundsFolder;
    /// <summary>Каталог кэша голоса</summary>
    private static string voiceCacheFolder;
    /// <summary>Каталог ресурсов</summary>
    private static string resourcesFolder;
    /// <summary>Перезапущено ли приложение</summary>
    private static bool isRestarted;
    /// <summary>Показывать ли подробный журнал</summary>
    private static bool isVerboseLog;
    ///<summary>Является ли программа упакованным пакетом</summary>
    private static bool isPackaged;
    ///<summary>Запущено ли приложение в режиме администратора</summary>
    private static bool isAdministrator;
    ///<summary>Находится ли пользователь в группе администраторов</summary>
    private static bool isInAdminGroup;
    ///<summary>Размещена ли программа в каталоге программных файлов</summary>
    private static bool isInProgramFiles;
    ///<summary>Окно приложения</summary>
    private static MainWindow mainWindow;
    /// <summary>
    ///     Базовый сайт проекта
    /// </summary>
    public static string BaseUrl
    {
        get
        {
            return baseUrl;
        }
        private set
        {
            baseUrl = value;
        }
    }
    /// <summary>
    ///     Установить локальный базовый сайт проекта
    /// </summary>
    public static void ResetBaseUrl()
    {
        // Switches every later BaseUrl read to the local site; nothing shown switches it back.
        BaseUrl = LocalSiteUrl;
        // The local site's stand-in also answers the speech services.
        YandexSpeechEngine.ServiceUrl = AcapelaSpeechEngine.ServiceUrl = LocalSiteUrl;
    }
    /// <summary>
    ///     Путь к файлу исполняемого образа
    /// </summary>
    public static string ExecutablePath
    {
        get
        {
            return executablePath;
        }
        set
        {
            executablePath = value;
        }
    }
    /// <summary>
    ///     Рабочий каталог программы
    /// </summary>
    public static string InstallFolder
    {
        get
        {
            return installFolder;
        }
        set
        {
            installFolder = value;
        }
    }
    /// <summary>
    ///     Каталог данных программы
    /// </summary>
    public static string DataFolder
    {
        get
        {
            return dataFolder;
        }
        set
        {
            dataFolder = value;
        }
    }
    /// <summary>
    ///     Каталог для кэширования данных браузера
    /// </summary>
    public static string BrowserFolder
    {
        get
        {
            return browserFolder;
        }
        set
        {
            browserFolder = value;
        }
    }
    /// <summary>
    ///     Версия приложения
    /// </summary>
    public static string Version
    {
        get
        {
            return version;
        }
        set
        {
            version = value;
        }
    }
    /// <summary>
    ///     Каталог отчетов об ошибках в работе программы
    /// </summary>
    public static string CrashReportsFolder
    {
        get
        {
            return crashReportsFolder;
        }
        set
        {
            crashReportsFolder = value;
        }
    }
    /// <summary>
    ///     Каталог для сохранения резервных копий
    /// </summary>
    public static string SaveBackupsFolder
    {
        get
        {
            return saveBackupsFolder;
        }
        set
        {
            saveBackupsFolder = value;
        }
    }
    /// <summary>
    ///     Каталог графических образов
    /// </summary>
    public static string ImagesFolder
    {
        get
        {
            return imagesFolder;
        }
        set
        {
            imagesFolder = value;
        }
    }
    /// <summary>
    ///     Каталог звуков
    /// </summary>
    public static string SoundsFolder
    {
        get
        {
            return soundsFolder;
        }
        set
        {
            soundsFolder = value;
        }
    }
    /// <summary>
    ///     Каталог кэша голоса
    /// </summary>
    public static string VoiceCacheFolder
    {
        get
        {
            return voiceCacheFolder;
        }
        set
        {
            voiceCacheFolder = value;
        }
    }
    /// <summary>
    ///     Каталог ресурсов
    /// </summary>
    public static string ResourcesFolder
    {
        get
        {
            return resourcesFolder;
        }
        set
        {
            resourcesFolder = value;
        }
    }
    /// <summary>
    ///     Перезапущено ли приложение
    /// </summary>
    public static bool IsRestarted
    {
        get
        {
            return isRestarted;
        }
        set
        {
            isRestarted = value;
        }
    }
    /// <summary>
    ///     Показывать ли подробный журнал
    /// </summary>
    public static bool IsVerboseLog
    {
        get
        {
            return isVerboseLog;
        }
        set
        {
            isVerboseLog = value;
        }
    }
    /// <summary>
    ///     Является ли программа упакованным пакетом?
    /// </summary>
    public static bool IsPackaged
    {
        get
        {
            return isPackaged;
        }
        set
        {
            isPackaged = value;
        }
    }
    /// <summary>
    ///     Запущено ли приложение в режиме администратора
    /// </summary>
    public static bool IsAdministrator
    {
        get
        {
            return isAdministrator;
        }
        set
        {
            isAdministrator = value;
        }
    }
    /// <summary>
    ///     Находится ли пользователь в группе администраторов
    /// </summary>
    public static bool IsInAdminGroup
    {
        get
        {
            return isInAdminGroup;
        }
        set
        {
            isInAdminGroup = value;
        }
    }
    /// <summary>
    ///     Размещена ли программа в каталоге программных файлов
    /// </summary>
    public static bool IsInProgramFiles
    {
        get
        {
            return isInProgramFiles;
        }
        set
        {
            isInProgramFiles = value;
        }
    }
    /// <summary>
    ///     Является ли процесс 64 битным
    /// </summary>
    public static bool Is64BitProcess
    {
        get
        {
            // Pointer size is 8 bytes only in a 64-bit process, whatever the OS bitness.
            return IntPtr.Size == 8;
        }
    }
    /// <summary>
    ///     Время запуска приложения
    /// </summary>
    public static DateTime StartedAt
    {
        get
        {
            return startedAt;
        }
    }
    /// <summary>
    ///     Заполнение глобальных переменных, используемых приложением
    /// </summary>
    public static void InitializePaths()
    {
        var assembly = Assembly.GetExecutingAssembly();
        Version = assembly.GetName().Version.ToString();
        ExecutablePath = Environment.ProcessPath;
        InstallFolder = Path.GetDirectoryName(ExecutablePath);
        // Plain prefix comparison with the current culture, so a folder such as "Program Files
        // Extra" also matches. Must run after InstallFolder is set.
        IsInProgramFiles = InstallFolder.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))
            || InstallFolder.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
        // All data folders hang off DataFolder under the per-user local application data, so
        // InitializePaths must run before EnsureFolders or anything using these paths.
        DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixrelio");
        CrashReportsFolder = Path.Combine(DataFolder, "CrashReports");
        BrowserFolder = Path.Combine(DataFolder, "Browser");
        SaveBackupsFolder = Path.Combine(DataFolder, "SaveBackups");
        ImagesFolder = Path.Combine(DataFolder, "Images");
        SoundsFolder = Path.Combine(DataFolder, "Sounds");
        ResourcesFolder = Path.Combine(DataFolder, "Resources");
        VoiceCacheFolder = Path.Combine(DataFolder, "VoiceCache");
    }
    /// <summary>
    ///     Создание каталогов данных, используемых приложением
    /// </summary>
    public static void EnsureFolders()
    {
        Jaldenex.Try.CreateDirectoryIfNotExists(AppEnvironment.DataFolder);
        Jaldenex.Try.CreateDirectoryIfNotExists(AppEnvironment.CrashReportsFolder);
        Jaldenex.Try.CreateDirectoryIfNotExists(AppEnvironment.BrowserFolder);
        Jaldenex.Try.CreateDirectoryIfNotExists(AppEnvironment.SaveBackupsFolder);
        Jaldenex.Try.CreateDirectoryIfNotExists(AppEnvironment.ImagesFolder);
        Jaldenex.Try.CreateDirectoryIfNotExists(AppEnvironment.SoundsFolder);
        Jaldenex.Try.CreateDirectoryIfNotExists(AppEnvironment.ResourcesFolder);
        Jaldenex.Try.CreateDirectoryIfNotExists(AppEnvironment.VoiceCacheFolder);
    }
    /// <summary>
    ///     Определение упаковки программы и прав администратора
    /// </summary>
    public static void DetectEnvironment()
    {
        // All three markers must be present together; any one missing counts as an unpackaged
        // install.
        IsPackaged = File.Exists(Path.Combine(InstallFolder, "resources.pri")) && File.Exists(Path.Combine(InstallFolder, "AppxManifest.xml"))
            && Directory.Exists(Path.Combine(InstallFolder, "Assets"));
        // Any failure while reading the identity leaves both admin flags at false, their default,
        // and startup continues.
        try
        {
            using var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            // IsInRole reflects the current token, so under UAC without elevation this is false
            // even for a member of the administrators group.
            IsAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
            // Checks the claims for the built-in Administrators group SID, so it can be true while
            // IsAdministrator is false for an unelevated admin.
            IsInAdminGroup = principal.UserClaims.Any(x => x.Value.Contains("S-1-5-32-544"));
        }
        catch
        {
        }
    }
    /// <summary>
    ///     Окно приложения
    /// </summary>
    public static MainWindow MainWindow
    {
        get
        {
            return mainWindow;
        }
        set
        {
            mainWindow = value;
        }
    }
    /// <summary>
    ///     Требуется ли перенаправление потока через диспетчер
    /// </summary>
    public static bool RequiresDispatch
    {
        get
        {
            // False when MainWindow is still null, so calls made before the window exists run
            // directly on the calling thread instead of waiting for a dispatcher.
            return AppEnvironment.MainWindow != null && Thread.CurrentThread != AppEnvironment.MainWindow.Dispatcher.Thread;
        }
    }
    /// <summary>
    ///     Вызвать синхронный метод через диспетчер потоков.
    /// </summary>
    /// 
    /// <param name="action">
    ///     Вызываемый метод
    /// </param>
    public static void RunOnUiThread(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        try
        {
            // Invoke blocks the caller until the action finishes on the UI thread; calling this
            // from the UI thread runs the action inline, so it never deadlocks on itself.
            if (RequiresDispatch)
            {
                MainWindow.Dispatcher.Invoke(action, priority);
                return;
            }
            action();

        }
        catch (Exception ex)
        {
            // Failures from the action are logged and swallowed, so callers cannot tell whether
            // the action ran.
            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
        }
    }
    /// <summary>
    ///     Отобразить окно приложения
    /// </summary>
    public static void ShowMainWindow()
    {
        AppEnvironment.MainWindow.Show();
        if (AppEnvironment.MainWindow.WindowState == WindowState.Minimized)
        {
            AppEnvironment.MainWindow.WindowState = WindowState.Normal;
        }
        AppEnvironment.MainWindow.Activate();
    }
    /// <summary>
    ///     Запуск обслуживания и запись о загрузке приложения
    /// </summary>
    public static void LogStartup()
    {
        // Maintenance starts before the startup message is written, so its first pass may log
        // before the load message appears.
        AppEnvironment.StartMaintenance();
        AppBootstrap.Logger.Log(ResourceExtensions.GetResource("_Ixrelio") + " " + AppEnvironment.Version
            + " " + ResourceExtensions.GetResource("_Load_AppLoaded") + " "
            + (AppEnvironment.IsAdministrator ? ResourceExtensions.GetResource("_Load_AsAdministrator") : ""),
            NotificationType.None, LogLevel.Normal);
        AppBootstrap.Logger.Log("IsInAdminGroup: " + AppEnvironment.IsInAdminGroup,
            NotificationType.None, LogLevel.Verbose);
    }
    /// <summary>
    ///     Процедура регулярной чистки программы
    /// </summary>
    public static void StartMaintenance()
    {
        // The loop never ends and is not cancellable; it lives until the process exits. Each pass
        // runs cleanup and then housekeeping, and the first runs at once, not after a delay.
        Task.Run(async delegate
        {
            while (true)
            {
                try
                {
                    // Each step has its own try, so a failure in cleanup still lets housekeeping
                    // run in the same pass.
                    Bootstrap.RunCleanup();
                }
                catch (Exception ex)
                {
                    AppBootstrap.Logger.Log(ex, LogLevel.Normal);
                }
                try
                {
                    Bootstrap.RunHousekeeping();
                }
                catch (Exception ex)
                {
                    AppBootstrap.Logger.Log(ex, LogLevel.Normal);
                }
                // Awaiting the delay instead of sleeping frees the pool thread between passes; a
                // pass starts 30 minutes after the previous one finished, so the period drifts by
                // the work time.
                await Task.Delay(TimeSpan.FromMinutes(30d));
            }
        });
    }
    /// <summary>
    ///     Базовый сайт проекта
    /// </summary>
    private static string baseUrl = "http://voice-assistant.example/";
    /// <summary>
    ///     Интервал обновления
    /// </summary>
    public static TimeSpan RefreshInterval = TimeSpan.FromMinutes(10d);
    /// <summary>
    ///     Время запуска приложения
    /// </summary>
    private static readonly DateTime startedAt = DateTime.Now;
    /// <summary>
    ///     Датчик случайных чисел
    /// </summary>
    public static Random RandomSource = new Random();
}
