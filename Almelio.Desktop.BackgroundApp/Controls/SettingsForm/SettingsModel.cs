using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.RegistryHandler;
using Microsoft.Win32;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Controls.SettingsForm
{
    /// <summary>
    /// The settings window's model: the account, the scan folders and the settings the app reads
    /// (HighQuality, AutomaticMode, the startup Run entry), update check and sign out.
    /// </summary>
    public class SettingsModel : ViewModelBase
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        // The Run entry CRegistryHandler.GetStartupRegistryValue looks for.
        private const string RunKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string RunValueName = "Almelio video editor tray app";

        private string _selectedFolder;

        public SettingsModel(UserSettings userSettings)
        {
            Email = new SavedUser(Settings.Default.User).Login;
            PlanName = userSettings.active_package != null ? userSettings.active_package.name : null;
            Folders = new ObservableCollection<string>(ConfigService.GetFoldersFromConfig());

            AddFolderCommand = new RelayCommand(() =>
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        AddFolder(dialog.SelectedPath);
                }
            });
            RemoveFolderCommand = new RelayCommand(() => RemoveFolder(SelectedFolder));
            CheckForUpdatesCommand = new RelayCommand(() => SimpleIoc.Default.GetInstance<AppUpdater>().Check(false));
            SignOutCommand = new RelayCommand(SignOut);
        }

        /// <summary>Raised once the sign-out has been sent, so the window closes.</summary>
        public event EventHandler SignedOut;

        public string Email { get; private set; }

        /// <summary>The active package's name; null for an account without one.</summary>
        public string PlanName { get; private set; }

        public ObservableCollection<string> Folders { get; private set; }

        public string SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                _selectedFolder = value;
                RaisePropertyChanged("SelectedFolder");
            }
        }

        public bool HighQuality
        {
            get { return Settings.Default.HighQuality; }
            set
            {
                Settings.Default.HighQuality = value;
                Settings.Default.Save();
                RaisePropertyChanged("HighQuality");
            }
        }

        /// <summary>The values the installer offers for the automatic mode.</summary>
        public string[] AutomaticModes
        {
            get { return new[] { "OFF", "DAILY", "WEEKLY", "MONTHLY" }; }
        }

        public string AutomaticMode
        {
            get { return Settings.Default.AutomaticMode; }
            set
            {
                Settings.Default.AutomaticMode = value;
                Settings.Default.Save();
                RaisePropertyChanged("AutomaticMode");
            }
        }

        public bool LaunchOnStartup
        {
            get { return CRegistryHandler.Instance.GetStartupRegistryValue(); }
            set
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RunKeyName))
                {
                    if (value)
                        key.SetValue(RunValueName, "\"" + Assembly.GetExecutingAssembly().Location + "\"");
                    else
                        key.DeleteValue(RunValueName, false);
                }
                RaisePropertyChanged("LaunchOnStartup");
            }
        }

        public ICommand AddFolderCommand { get; private set; }

        public ICommand RemoveFolderCommand { get; private set; }

        public ICommand CheckForUpdatesCommand { get; private set; }

        public ICommand SignOutCommand { get; private set; }

        /// <summary>
        /// Adds the folder to the grabber config; the folders are scanned again and the events list is
        /// built anew with it.
        /// </summary>
        public void AddFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder) || Folders.Contains(folder))
                return;
            ConfigService.UpdateJsonConfig(folder, UpdateFilter.add);
            Folders.Add(folder);
            Messenger.Default.Send(Message.REINIT_EVENTS);
        }

        /// <summary>
        /// Removes the folder from the grabber config; the folders are scanned again and the events
        /// list is built anew without it.
        /// </summary>
        public void RemoveFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return;
            ConfigService.UpdateJsonConfig(folder, UpdateFilter.remove);
            Folders.Remove(folder);
            Messenger.Default.Send(Message.REINIT_EVENTS);
        }

        private async void SignOut()
        {
            // Running uploads are cancelled only after the user agrees; otherwise nothing happens.
            if (!await NotificationService.NotifyAboutActiveSessions())
                return;
            _log.Debug("Signing out from settings");
            Messenger.Default.Send(Message.SIGNOUT);
            if (SignedOut != null)
                SignedOut(this, EventArgs.Empty);
        }
    }
}
