/*
 * Runs a single-instance WPF background agent. The static constructor claims a named mutex, and
 * when another process already holds it, it brings that process's main window forward and exits.
 * Startup migrates settings once, then builds and starts the configuration, API client, watchdogs,
 * event processor and services, opens the main window, writes registry values and broadcasts the
 * sign-in message. Unhandled exceptions from the AppDomain and the dispatcher are logged and
 * reported. Exit stops the watchdogs and the processor, detaches the handler and ends the process
 * with code 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Almelio.Desktop.BackgroundApp.Configuration;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.View;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.BackgroundApp.WebApiClient;
using Microsoft.Win32;
using NLog;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Almelio.Desktop.ReportingSystem;

namespace Almelio.Desktop.BackgroundApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string ALMELIO_SERVER_URL = @"http://www.moviemaker.example";
        private const string ALMELIO_TEST_SERVER_URL = @"http://staging.moviemaker.example";
        private static readonly Logger _log;
        private IApiClient _apiClient;
        private IFolderWatchdog _folderManager;
        private IDriveWatchdog _driveWatchdog;
        private IEventProcessor _eventManager;
        private IConfigurationHost _config;
        private IMovieService _movieService;
        private CacheService _cacheService;
        private AppUpdater _appUpdater;
        private EventModel _eventModel;
        private NotificationService _notifService;
        /// <summary>
        /// The static field keeps a reference to the mutex for the whole process lifetime, so a
        /// later launch still finds the name taken.
        /// </summary>
        private static readonly Mutex singleInstanceWatcher;
        /// <summary>
        /// True only when this process created the named mutex, so it marks the first instance.
        /// </summary>
        private static readonly bool createdNew;


        /// <summary>
        /// Runs once, before any App member is used, so a duplicate launch exits before any startup
        /// work or window creation.
        /// </summary>
        static App()
        {
            _log = LogManager.GetCurrentClassLogger();
            // The mutex is named after the executing assembly, so any process of the same assembly
            // name competes for it, and the first one also takes initial ownership.
            singleInstanceWatcher = new Mutex(true, Assembly.GetExecutingAssembly().GetName().Name, out createdNew);
            // The first instance captures the current thread's dispatcher for the MvvmLight
            // dispatcher helper.
            if (createdNew)
                DispatcherHelper.Initialize();
            else
            {
                try
                {
                    // Restores the running instance's window in the state this user last saved,
                    // maximized or normal, and then focuses it.
                    var mainHandler = Utils.FindMainWindowHandler();
                    if (GetMainWindowState() == WindowState.Maximized.ToString())
                        NativeMethods.ShowWindow(mainHandler, NativeMethods.WindowShowStyle.ShowMaximized);
                    else
                        NativeMethods.ShowWindow(mainHandler, NativeMethods.WindowShowStyle.ShowNormal);

                    NativeMethods.SetForegroundWindow(mainHandler);
                    // Both the success and the error path exit with -2, so a second instance never
                    // continues past this constructor.
                    Environment.Exit(-2);
                }
                catch (Exception ex)
                {
                    _log.Error("problem in App() can't open main window:", ex.Message);
                    Environment.Exit(-2);
                }
            }
        }

        /// <summary>
        /// The saved state is compared as text with WindowState.Maximized.ToString().
        /// </summary>
        private static string GetMainWindowState()
        {
            return Settings.Default.MainWindowState.ToString();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Upgraded reads false only until the first run that completes this block. Upgrade
            // copies values from the previous settings version, and HighQuality is then forced to
            // true that one time.
            if (!Settings.Default.Upgraded)
            {
                Settings.Default.Upgrade();
                Settings.Default.Upgraded = true;
                Settings.Default.HighQuality = true;
                Settings.Default.Save();
            }
            // Re-reads the persisted settings, so the values below come from what was just saved.
            Settings.Default.Reload();

            // Makes relative paths resolve against the executable's folder, whatever directory the
            // app was launched from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // Attach to global exception logging (App.xaml attaches the dispatcher handler)
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            _notifService = new NotificationService();

            _log.Info("Starting Almelio service agent...");
            // Load user configuration 
            _config = new ConfigurationHost();
            _log.Debug("Creating api client...");
            // The server address comes from the user's settings, not from the constants above.
            _apiClient = new ApiClient(Settings.Default.ServerUrl);

            // The device id is set before the open report is sent, so that report carries it.
            Reporter.Instance.DistinctId =
                    SingletonBase<DeviceInfoService>.Instance.DevId;
            Reporter.Instance.AppOpenReport(OpenVia.Installer, Settings.Default.FirstRun);

            _log.Debug("Creating folder scanner...");
            // The event processor is given the folder watchdog, so the watchdog must exist first.
            // Starting happens only after all three are built: drive, then folder, then event.
            _folderManager = new FolderWatchdog(_config);
            _eventManager = new EventProcessor(_folderManager, _config);

            _log.Debug("Creating device watchdog...");
            _driveWatchdog = new DriveWatchdog(_config);
            _driveWatchdog.Start();
            _folderManager.Start();
            _eventManager.Start();

            if (_apiClient != null)
            {
                _movieService = new MovieService(_apiClient);
                _cacheService = new CacheService(_apiClient);
                _appUpdater = new AppUpdater(_apiClient);
            }

            // The event model wraps the three running components that were started above.
            _eventModel = new EventModel(_driveWatchdog, _folderManager, _eventManager);
            Current.MainWindow = new MainWindow();
            Utils.OpenMainWindow();
            SetRegistryKeyForBrowser();
            SetVersionInRegistry();
            // Now that the services and the main window listen for IsAuthorized: the saved session
            // signs in again, else the login form opens (the saved user, if any, signs in silently).
            Messenger.Default.Send(string.IsNullOrEmpty(Settings.Default.SessionId) ? Message.RELOGIN : Message.AUTHORIZE_AFTER_RECONNECT);
        }

        /// <summary>
        /// A tray double-click reopens the main window through the same helper used at startup.
        /// </summary>
        private void NotifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            Utils.OpenMainWindow();
        }

        private void SetRegistryKeyForBrowser()
        {
            const string regPath = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            // FEATURE_BROWSER_EMULATION is keyed by executable name; 11000 makes WebBrowser
            // controls in almelio.exe render in IE11 edge mode. Renaming the executable drops
            // this setting.
            Registry.SetValue(regPath, "almelio.exe", 11000, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Stores the formatted version as a string under the current user's key, opened for
        /// writing. Any failure is only logged, and startup continues.
        /// </summary>
        private void SetVersionInRegistry()
        {
            var subKey = @"Software\Almelio\Almelio Background App";
            var prevVerKey = @"Previous Version";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true))
                {
                    key.SetValue(prevVerKey, Utils.GetFormattedVersion(), RegistryValueKind.String); //write to registry
                }
            }
            catch (Exception ex)
            {
                _log.Error("version doesn't set in registry:", ex.Message);
            }
        }

        /// <summary>
        /// Catches exceptions from any thread. It logs and reports them but does not prevent the
        /// process from terminating.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Error("Fatal Application Exception:", (Exception)e.ExceptionObject);
            SendErrorReport((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Handles exceptions thrown on the UI thread; they are logged and reported the same way as
        /// AppDomain ones.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            _log.Error("Fatal UI Exception:", e.Exception);
            SendErrorReport(e.Exception);
            e.Handled = false; //if true - app isn't close and continue to work without exception throw
        }

        private void SendErrorReport(Exception exc)
        {
            Reporter.Instance.ErrorReport(exc);
        }

        /// <summary>
        /// Stops the drive watchdog, then the folder watchdog, then the event processor. The null
        /// checks cover an exit that happens before startup has created them.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            _log.Info("Stopping Almelio service agent...");

            _log.Debug("Stopping movies polling...");
            if (_driveWatchdog != null)
            {
                _log.Debug("Stopping drive manager...");
                _driveWatchdog.Stop();
            }

            if (_folderManager != null)
            {
                _log.Debug("Stopping folder manager...");
                _folderManager.Stop();
            }

            if (_eventManager != null)
            {
                _log.Debug("Stopping event manager...");
                _eventManager.Stop();
            }

            // Detach global exception logging
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            NotificationService.Close();
            ViewModelLocator.Cleanup();
            _log.Info("Application stopped...");
            // Environment.Exit ends the process even if background threads are still running.
            Environment.Exit(0);
        }

        /// <summary>
        /// Extends Status with an upload URL, a redirect flag, upload parameters and an ordering
        /// value.
        /// </summary>
        public class ReportResponse : Status
        {
            public string upload_url;
            public bool need_redirect;
            public Dictionary<string, string> upload_params;
            public string ordering;
        }
    }

}
