using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using mz;
using Jaldenex;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;

static class ApplicationEnvironment
{
    #region Константы

    public const string FKA = "http://assistant-site.example/";
    public const string gKA = "http://localhost:53875/";
    public const string GKA = "http://203.0.113.80/";
    public const string hKA = "-uninstall";
    public const string HKA = "-handler";
    public const string iKA = "-cpu";
    public const string IKA = "-memory";
    public const string jKA = "-hooks";
    public const string JKA = "-localSite";
    public const string kKA = "-log";
    public const string KKA = "-restarted";

    #endregion

    #region Свойства

    /// <summary>
    /// Текущий адрес сайта разработчика
    /// </summary>
    public static string JJA
    {
        get { return siteAddress; }
        // Set only through qkA, which switches the address to the local host.
        private set { siteAddress = value; }
    }

    /// <summary>
    /// Установка адреса сайта на локальный хост
    /// </summary>
    public static void qkA()
    {
        JJA = gKA;
    }

    /// <summary>
    /// Путь к текущей сборке приложения 
    /// </summary>
    public static string uKA
    {
        get { return assemblyPath; }
        set { assemblyPath = value; }
    }

    /// <summary>
    /// Путь к папке расположения приложения 
    /// </summary>
    public static string UKA
    {
        get { return applicationFolder; }
        set { applicationFolder = value; }
    }

    /// <summary>
    /// Путь к текущему профилю пользователя
    /// </summary>
    public static string vKA
    {
        get { return profileFolder; }
        set { profileFolder = value; }
    }

    /// <summary>
    /// Путь к папке обозревателя
    /// </summary>
    public static string VKA
    {
        get { return browserFolder; }
        set { browserFolder = value; }
    }

    /// <summary>
    /// Текущий номер версии
    /// </summary>
    public static string wKA
    {
        get { return version; }
        set { version = value; }
    }

    /// <summary>
    /// Путь к папке отчётов
    /// </summary>
    public static string WKA
    {
        get { return crashReportsFolder; }
        set { crashReportsFolder = value; }
    }

    /// <summary>
    /// Путь к папке со временной копией модели
    /// </summary>
    public static string xKA
    {
        get { return backupsFolder; }
        set { backupsFolder = value; }
    }

    /// <summary>
    /// Путь к папке со временными картинками
    /// </summary>
    public static string XKA
    {
        get { return imagesFolder; }
        set { imagesFolder = value; }
    }

    /// <summary>
    /// Путь к папке со временными звуками
    /// </summary>
    public static string yKA
    {
        get { return soundsFolder; }
        set { soundsFolder = value; }
    }

    /// <summary>
    /// Путь к папке кэша озвучки
    /// </summary>
    public static string YKA
    {
        get { return voiceCacheFolder; }
        set { voiceCacheFolder = value; }
    }

    /// <summary>
    /// Путь к папке общих ресурсов
    /// </summary>
    public static string zKA
    {
        get { return resourcesFolder; }
        set { resourcesFolder = value; }
    }

    /// <summary>
    /// Состояние того, что приложение установлено из пакета Store
    /// </summary>
    public static bool ZKA
    {
        get { return isStorePackage; }
        set { isStorePackage = value; }
    }

    /// <summary>
    /// Состояние того, что была перезапущена
    /// </summary>
    public static bool ddv
    {
        get { return isRestarted; }
        set { isRestarted = value; }
    }

    /// <summary>
    /// Состояние того, что приложение запущено из пакета Store
    /// </summary>
    public static bool ddw
    {
        get { return isStoreLaunch; }
        set { isStoreLaunch = value; }
    }

    /// <summary>
    /// Состояние того, что приложение запущено в старте системы
    /// </summary>
    public static bool ddx
    {
        get { return isAutostart; }
        set { isAutostart = value; }
    }

    #endregion

    #region Контроль на 32 или 64 бита

    /// <summary>
    /// Состояние 64 битного процесса 
    /// </summary>
    public static bool ddy
    {
        // IntPtr is 8 bytes in a 64-bit process and 4 bytes in a 32-bit one.
        get { return IntPtr.Size == 8; }
    }

    #endregion

    #region Настройка параметров запуска
    
    /// <summary>
    /// Public and mutable, so any caller can change this interval at run time.
    /// </summary>
    public static TimeSpan lKA = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Точка начала отсчёта времени, от которого высчитывается возраст приложения
    /// </summary>
    private static readonly DateTime startTime = DateTime.Now;

    /// <summary>
    /// Время запуска
    /// </summary>
    public static DateTime ddz
    {
        get { return startTime; }
    }

    /// <summary>
    /// Рандомайзер
    /// </summary>
    public static Random TKA = new Random();

    /// <summary>
    /// Путь к текущей сборке приложения 
    /// </summary>
    private static string assemblyPath;

    /// <summary>
    /// Путь к папке расположения приложения 
    /// </summary>
    private static string applicationFolder;

    /// <summary>
    /// Путь к текущему профилю пользователя
    /// </summary>
    private static string profileFolder;

    /// <summary>
    /// Путь к папке обозревателя
    /// </summary>
    private static string browserFolder;

    /// <summary>
    /// Текущий номер версии
    /// </summary>
    private static string version;

    /// <summary>
    /// Путь к папке отчётов
    /// </summary>
    private static string crashReportsFolder;

    /// <summary>
    /// Путь к папке со временной копией модели
    /// </summary>
    private static string backupsFolder;

    /// <summary>
    /// Путь к папке со временными картинками
    /// </summary>
    private static string imagesFolder;

    /// <summary>
    /// Путь к папке со временными звуками
    /// </summary>
    private static string soundsFolder;

    /// <summary>
    /// Путь к папке кэша озвучки
    /// </summary>
    private static string voiceCacheFolder;

    /// <summary>
    /// Путь к папке общих ресурсов
    /// </summary>
    private static string resourcesFolder;

    /// <summary>
    /// Состояние того, что приложение установлено из пакета Store
    /// </summary>
    private static bool isStorePackage;

    /// <summary>
    /// Состояние того, что была перезапущена
    /// </summary>
    private static bool isRestarted;

    /// <summary>
    /// Состояние того, что приложение запущено из пакета Store
    /// </summary>
    private static bool isStoreLaunch;

    /// <summary>
    /// Состояние того, что приложение запущено в старте системы
    /// </summary>
    private static bool isAutostart;

    /// <summary>
    /// Текущий адрес сайта разработчика
    /// </summary>
    private static string siteAddress = FKA;

    #endregion

    #region Поля свойств потока окна

    private static pC window;

    public static pC bC
    {
        get { return window; }
        set { window = value; }
    }
    
    #endregion

    #region Методы настройки параметров запуска

    /// <summary>
    /// Получение параметров приложения
    /// </summary>
    public static void AKA()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();

        wKA = assembly.GetName().Version.ToString();

        uKA = assembly.Location;
        UKA = Path.GetDirectoryName(uKA);

        // Every working folder sits under the per-user local application data folder, so each user
        // keeps separate data.
        vKA = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixrelio");
        WKA = Path.Combine(vKA, "CrashReports");
        VKA = Path.Combine(vKA, "Browser");
        xKA = Path.Combine(vKA, "SaveBackups");
        XKA = Path.Combine(vKA, "Images");
        yKA = Path.Combine(vKA, "Sounds");
        zKA = Path.Combine(vKA, "Resources");
        YKA = Path.Combine(vKA, "VoiceCache");
    }

    /// <summary>
    /// Создание необходимых директорий
    /// </summary>
    public static void bKA()
    {
        vKA.CreateDirectoryIfNotExists();
        WKA.CreateDirectoryIfNotExists();
        VKA.CreateDirectoryIfNotExists();
        xKA.CreateDirectoryIfNotExists();
        XKA.CreateDirectoryIfNotExists();
        yKA.CreateDirectoryIfNotExists();
        zKA.CreateDirectoryIfNotExists();
        YKA.CreateDirectoryIfNotExists();
    }

    /// <summary>
    /// Проверка запуска из пакета Store
    /// </summary>
    public static void BKA()
    {
        // Store-launched only when all three package markers are present in the application
        // folder; one missing marker makes it false.
        ddw = File.Exists(Path.Combine(UKA, "resources.pri")) && File.Exists(Path.Combine(UKA, "AppxManifest.xml")) &&
              Directory.Exists(Path.Combine(UKA, "Assets"));
    }
    
    #endregion

    #region Методы отображения окна глазами пользователя

    /// <summary>
    /// Состояние потока доступа к окну
    /// </summary>
    public static bool dea
    {
        // True only when a window is set and the caller is not on its dispatcher thread; without a
        // window, delegates run directly on the caller.
        get { return bC != null && Thread.CurrentThread != bC.Dispatcher.Thread; }
    }

    /// <summary>
    /// Выполнение делегата из доступа к окну, любой нити исполнения
    /// </summary>
    /// <param name="b">Делегат</param>
    /// <param name="c">Приоритет выполнения команды в нити окна</param>
    public static void DKA(Action b, DispatcherPriority c = DispatcherPriority.Normal)
    {
        try
        {
            if (dea)
                bC.Dispatcher.Invoke(b, c);
            else
                b();
        }
        catch (Exception ex)
        {
            // Exceptions from the delegate are reported rather than thrown back to the caller.
            Cz.ddj.vx(ex);
        }
    }

    /// <summary>
    /// Отображает и активирует окно поверх других окон
    /// </summary>
    public static void eKA()
    {
        // Show alone does not restore a minimized window, so its state is reset before Activate
        // brings it forward.
        bC.Show();

        if (bC.WindowState == WindowState.Minimized)
            bC.WindowState = WindowState.Normal;

        bC.Activate();
    }

    #endregion

    #region Приложение

    /// <summary>
    /// Запуск фонового обслуживания и уведомление о загрузке приложения
    /// </summary>
    public static void EKA()
    {
        // The maintenance loop starts before the loaded notice; fKA returns at once because the
        // loop runs on the thread pool.
        fKA();
        Cz.ddj.vx(abb.bah("_Ixrelio") + " " + wKA + " " + abb.bah("_Load_AppLoaded"), NotificationType.Normal);
    }

    /// <summary>
    /// Запуск фоновой задачи обслуживания, повторяемой каждые 30 минут
    /// </summary>
    public static void fKA()
    {
        Task.Run(async () =>
        {
            while (true)
            {
                // Each step has its own try so a failure in one does not skip the other or end the
                // loop.
                try
                {
                    ShA.VhA();
                }
                catch (Exception ex)
                {
                    Cz.ddj.vx(ex);
                }

                try
                {
                    ShA.vhA();
                }
                catch (Exception ex)
                {
                    Cz.ddj.vx(ex);
                }

                // The first pass runs at once; the 30-minute wait comes after each pass, and the
                // loop never ends for the life of the process.
                await Task.Delay(TimeSpan.FromMinutes(30));
            }
        });
    }

    #endregion
}
