/*
 * The main window's view model. It swaps the page shown between the events layout, a new
 * footage-selection page and the movies list, keeps an error message in step with network status,
 * and shows or hides a premium menu item depending on whether the user settings carry an active
 * package. The constructor builds the menu, wires the window-state and menu-click commands,
 * subscribes to network changes and registers Messenger handlers for sign-out, account upgrade and
 * authorization. User settings live in the shared UserInfoService singleton, and several paths
 * reload them through IApiClient and store them back there.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Almelio.Desktop.BackgroundApp.Controls.SettingsForm;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.View;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.ReportingSystem;
using NLog;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public MainViewModel()
        {
            IsActionMenuVisible = true;

            // The order fixes the indices 0, 1 and 2. ExecuteEventViewCommand sets
            // ViewSelectedIndex to 1 and ExecuteMyMoviesCommand sets it to 2, which match the
            // positions of the Events and My Movies items.
            ViewSelectionMenu = new ObservableCollection<ListBoxItem>
            {
                new ListBoxItem {Content = Resources.MainMenu_Create},
                new ListBoxItem {Content = Resources.MainMenu_Events},
                new ListBoxItem {Content = Resources.MainMenu_MyMovies}
            };

            // The premium item starts visible only when settings are already loaded and have no
            // package. With null settings it stays hidden until the IsAuthorized handler below
            // decides.
            if (SingletonBase<UserInfoService>.Instance.UserSettings != null &&
                SingletonBase<UserInfoService>.Instance.UserSettings.active_package == null)
            {
                IsPremiumMenuItemVisible = true;
            }

            // When the window has just become minimized, the events layout is re-initialized on
            // the dispatcher, unless it is already loading. The reinitWithoutLoading flag is
            // raised only around the Initialize call, so that call sees it and later calls do not.
            StateChangedCommand = new RelayCommand<EventArgs>(state =>
            {
                if (CurrentWindowState == WindowState.Minimized)
                {
                    DispatcherHelper.RunAsync(() =>
                    {
                        if (!ViewModelLocator.EventsSimpleLayout.IsLoading)
                        {
                            ViewModelLocator.EventsSimpleLayout.reinitWithoutLoading = true;
                            ViewModelLocator.EventsSimpleLayout.Initialize();
                            ViewModelLocator.EventsSimpleLayout.reinitWithoutLoading = false;
                        }
                    });
                }
            });

            // Later connectivity changes arrive through the handler; the check below covers the
            // state at construction, which raises no event.
            NetworkStatusServiceUpdated.Instance.NetworkStatusChanged += Instance_NetworkStatusChanged;
            
            if (!NetworkStatusServiceUpdated.Instance.NLM.IsConnectedToInternet)
            {
                ErrorMessage = Resources.Unable_Almelio_Server;
            }

            // Both NotificationMessage registrations receive every such message, so each handler
            // tests for its own notification and ignores the rest.
            Messenger.Default.Register<NotificationMessage>(this, (nm) =>
            {
                if (nm.Notification == Message.SIGNOUT.Notification)
                {
                    IsPremiumMenuItemVisible = false;
                    // Sign-out hides the premium item and returns the window to the events page.
                    ExecuteEventViewCommand();
                }
            });

            Messenger.Default.Register<NotificationMessage>(this, async (nm) =>
            {
                if (nm.Notification == Message.ACCOUNT_UPGRADED.Notification)
                {
                    // The settings are fetched again before the item is hidden, so the singleton
                    // holds the upgraded package.
                    SingletonBase<UserInfoService>.Instance.UserSettings = await ApiClient.GetUserSettings();
                    IsPremiumMenuItemVisible = false;
                }
            });

            Messenger.Default.Register<PropertyChangedMessage<bool>>(this, async (msg) =>
            {
                // Only a change of IsAuthorized to true is handled; a change to false does nothing
                // here.
                if (msg.PropertyName.Equals("IsAuthorized") && msg.NewValue)
                {
                    var settings = await ApiClient.GetUserSettings();
                    SingletonBase<UserInfoService>.Instance.UserSettings = settings;

                    // Null settings count the same as having no package, so the premium item is
                    // shown.
                    if (settings != null && settings.active_package != null)
                    {
                        IsPremiumMenuItemVisible = false;
                    }
                    else
                    {
                        IsPremiumMenuItemVisible = true;
                    }

                    ClientConnected();
                }
            });

            ViewSelectionChanged = new RelayCommand<MouseButtonEventArgs>(e =>
            {
                // Finds the ListBoxItem that contains the clicked element. A click on empty list
                // space gives null and is ignored.
                ListBoxItem item =
                    ItemsControl.ContainerFromElement(e.Source as ListBox, e.OriginalSource as DependencyObject) as
                        ListBoxItem;

                if (item == null)
                {
                    return;
                }

                // The item content, which comes from resource text, is compared with literal
                // strings. Content that matches none of them falls through and nothing happens.
                switch (item.Content as string)
                {
                    case "CREATE":
                        ExecuteSelectFootageCommand();
                        // The report runs on a background task so the page switch does not wait
                        // for it.
                        Task.Factory.StartNew(() => Reporter.Instance.SelectFootageOrThemesScreenEnterReport(Screen.AddFootageScreen, CreateFlow.CreateFromMainWindow));
                        break;
                    case "EVENTS":
                        ExecuteEventViewCommand();
                        break;
                    case "MY MOVIES":
                        ExecuteMyMoviesCommand();
                        break;
                }
            });
        }

        /// <summary>
        /// Resolved from SimpleIoc on every access, so an IApiClient must be registered before the
        /// first use.
        /// </summary>
        private IApiClient ApiClient
        {
            get
            {
                return SimpleIoc.Default.GetInstance<IApiClient>();
            }
        }

        private bool _isActionMenuVisible;

        private ICommand _viewSelectionChanged;

        private ViewModelBase _currentPageVM;

        public ObservableCollection<ListBoxItem> _viewSelectionMenu;

        private int _viewSelectedIndex;

        public string Version
        {
            get
            {
                Version version = Utils.GetApplicationVersion();
                return String.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
            }
        }

        public bool IsActionMenuVisible
        {
            get { return _isActionMenuVisible; }
            set
            {
                _isActionMenuVisible = value;
                RaisePropertyChanged(@"IsActionMenuVisible");
            }
        }

        public ICommand StateChangedCommand { get; set; }

        public ICommand ViewSelectionChanged
        {
            get { return _viewSelectionChanged; }
            set
            {
                _viewSelectionChanged = value;
                RaisePropertyChanged(@"ViewSelectionChanged");
            }
        }

        public ViewModelBase CurrentPageVM
        {
            get
            {
                return _currentPageVM;
            }
            set
            {
                // Assigning the same instance returns early and raises no change notification.
                if (_currentPageVM == value)
                    return;
                _currentPageVM = value;
                RaisePropertyChanged(@"CurrentPageVM");
            }
        }

        public ObservableCollection<ListBoxItem> ViewSelectionMenu
        {
            get
            {
                return _viewSelectionMenu;
            }
            set
            {
                if (_viewSelectionMenu == value)
                    return;
                _viewSelectionMenu = value;
                RaisePropertyChanged(@"ViewSelectionMenu");
            }
        }

        public int ViewSelectedIndex
        {
            get { return _viewSelectedIndex; }
            set
            {
                _viewSelectedIndex = value;
                RaisePropertyChanged(@"ViewSelectedIndex");
            }
        }

        private bool _isPremiumMenuItemVisible;

        public bool IsPremiumMenuItemVisible
        {
            get { return _isPremiumMenuItemVisible; }
            set
            {
                _isPremiumMenuItemVisible = value;
                RaisePropertyChanged(@"IsPremiumMenuItemVisible");
            }
        }

        private bool _isErrorMessageVisible;

        public bool IsErrorMessageVisible
        {
            get { return _isErrorMessageVisible; }
            set
            {
                _isErrorMessageVisible = value;
                RaisePropertyChanged(@"IsErrorMessageVisible");
            }
        }

        private string errorMessage;

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                // Null or empty values clear the message without logging.
                if (!String.IsNullOrEmpty(value))
                {
                    _log.Debug("Displaying Error message: \"{0}\"", errorMessage);
                }
                RaisePropertyChanged(@"ErrorMessage");
            }
        }

        /// <summary>
        /// Raises no change notification. StateChangedCommand reads it to tell whether the window
        /// is minimized.
        /// </summary>
        public WindowState CurrentWindowState { get; set; }

        private void Instance_NetworkStatusChanged(object sender, NetworkStatusChangedArgs e)
        {
            if (e.isConnection)
            {
                _log.Debug("Network  connected");
                ErrorMessage = null;
                // After a reconnect, a missing user-settings or device-config object triggers a
                // request to authorize again.
                if (SingletonBase<UserInfoService>.Instance.UserSettings == null || SingletonBase<DeviceInfoService>.Instance.DeviceConfig == null)
                {
                    Messenger.Default.Send(Message.AUTHORIZE_AFTER_RECONNECT);
                }
            }
            else
            {
                _log.Debug("Network  disconnected");
                ErrorMessage = Resources.Unable_Almelio_Server;
            }
        }


        private void ClientConnected()
        {
            AlmelioExceptionService.Instance.HideErrorPanel();
        }

        /// <summary>
        /// Makes SHOW_SCANNING go out at most once for the lifetime of this view model.
        /// </summary>
        private bool isScanningStarted = false;

        public void ExecuteEventViewCommand(bool closingMainWindow = false)
        {
            if (!isScanningStarted)
            {
                Messenger.Default.Send(MessageFromMessenger.Show_Scanning, Message.SHOW_SCANNING);
                isScanningStarted = true;
            }
            // The field is set directly and the change raised by hand, which leaves the error area
            // visible on the events page.
            _isErrorMessageVisible = true;
            RaisePropertyChanged(@"IsErrorMessageVisible");


            IsActionMenuVisible = true;
            ViewSelectedIndex = 1;

            CurrentPageVM = ViewModelLocator.EventsSimpleLayout;
            // When the main window is closing, the page is still switched but no report is sent.
            if (!closingMainWindow)
                ViewModelLocator.EventsSimpleLayout.SendReport();
        }

        /// <summary>
        /// Passing true skips the click report, for calls that do not come from the main menu.
        /// </summary>
        public void ExecuteGoPremiumCommand(bool isSendedFromAnotherPlace = false)
        {
            if (!isSendedFromAnotherPlace)
            {
                Task.Factory.StartNew(() => Reporter.Instance.GoPremiumShownOrPressReport(GoPremiumOperation.GoPremiumClick, "main menu"));
            }

            var vm = new UpgradeAccountBrowserPageViewModel();
            vm.UrlSource = GetUrlForUpgradeAccount();

            BrowserWindowForUpgrade view = new BrowserWindowForUpgrade { DataContext = vm };
            // ShowDialog blocks until the browser window closes, so the settings reload below runs
            // only afterwards.
            view.ShowDialog();

            // The purchase may have happened in the browser: the settings are read again, and only
            // a paid account sends ACCOUNT_UPGRADED (which hides the premium item).
            Task.Run(async () =>
            {
                try
                {
                    var settings = await ApiClient.GetUserSettings();
                    SingletonBase<UserInfoService>.Instance.UserSettings = settings;
                    if (settings != null && settings.active_package != null)
                    {
                        Messenger.Default.Send(Message.ACCOUNT_UPGRADED);
                    }
                }
                catch (Exception ex)
                {
                    // A failure is only logged; the premium item keeps its current state.
                    _log.Error("Settings after the upgrade page:", ex);
                }
            });
        }

        public void ExecuteSelectFootageCommand()
        {
            IsActionMenuVisible = false;

            // A new SelectFootageViewModel is created on every call, so earlier state on that page
            // is not kept. The action menu is hidden while it shows.
            CurrentPageVM = new SelectFootageViewModel();
        }

        public void ExecuteMyMoviesCommand()
        {
            IsActionMenuVisible = true;
            ViewSelectedIndex = 2;

            CurrentPageVM = ViewModelLocator.MyMovies;

            // Movies are loaded only while the list still reports IsLoading. Otherwise the
            // existing list is shown as it is.
            if (ViewModelLocator.MyMovies.IsLoading)
            {
                Task.Factory.StartNew(async () =>
                {
                    await ViewModelLocator.MyMovies.LoadMovies();
                });
            }

            // The screen-entry report is sent on every call, whether or not a load was started.
            Task.Factory.StartNew(() => Reporter.Instance.EnterMoviesScreenReport());
        }

        /// <summary>
        /// Opens the settings dialog only when settings are already cached. Otherwise it starts a
        /// background fetch and returns without showing anything, and a later call shows the dialog
        /// once the fetch has filled the singleton.
        /// </summary>
        public void ShowSettings()
        {
            // Get User Settings
            if (SingletonBase<Providers.UserInfoService>.Instance.UserSettings == null)
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    SingletonBase<UserInfoService>.Instance.UserSettings = await ApiClient.GetUserSettings();
                });

                return;
            }
            SettingsModel model = new SettingsModel(SingletonBase<Providers.UserInfoService>.Instance.UserSettings);
            SettingsView wind = new SettingsView(model);
            wind.ShowDialog();
        }


        /// <summary>
        /// Fills the configured format string, with the session id as {0} and the user agent as
        /// {1}.
        /// </summary>
        private string GetUrlForUpgradeAccount()
        {
            string resource = Settings.Default.RedirectToUpgradeAccount;
            string userAgent = Utils.GetApplicationUserAgent();
            string sessionId = "";
            try
            {
                sessionId = SimpleIoc.Default.GetInstance<IApiClient>().GetSessionId();
            }
            catch (Exception ex)
            {
                // When reading the session id throws, the error is logged and sessionId keeps its
                // initial value, so the URL is still built.
                _log.Error("User not logged in: ", ex);
            }

            return String.Format(resource, sessionId, userAgent);
        }

        /// <summary>
        /// Logs, then defers to the base MvvmLight cleanup.
        /// </summary>
        public override void Cleanup()
        {
            _log.Debug("Cleanup for main window model");
            base.Cleanup();
        }
    }
}
