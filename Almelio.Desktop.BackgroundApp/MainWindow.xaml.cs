using System;
using System.ComponentModel;
using System.Windows;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.RegistryHandler;
using MahApps.Metro.Controls;

namespace Almelio.Desktop.BackgroundApp
{
    /// <summary>
    /// The main window: menu, page area, error banner, Go Premium and Settings. Closing it ends the
    /// app (the updater closes it before it runs the installer).
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = ViewModelLocator.Main;
            StateChanged += MainWindow_StateChanged;

            // The first run (or an install that asks for it) opens on the onboarding tour.
            if (Settings.Default.FirstRun || CRegistryHandler.Instance.ShowOnboarding)
            {
                Model.IsActionMenuVisible = false;
                Model.CurrentPageVM = new WelcomeViewModel();
                Model.PropertyChanged += Model_PropertyChanged;
            }
            else
            {
                Model.ExecuteEventViewCommand();
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Once the user leaves the tour it is not shown again.
            if (e.PropertyName != "CurrentPageVM" || Model.CurrentPageVM is WelcomeViewModel)
                return;
            Model.PropertyChanged -= Model_PropertyChanged;
            Settings.Default.FirstRun = false;
            Settings.Default.Save();
            CRegistryHandler.Instance.ShowOnboarding = false;
        }

        private MainViewModel Model
        {
            get { return (MainViewModel)DataContext; }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // The state a second launch restores; a minimized window comes back as it was before.
            if (WindowState == WindowState.Minimized)
                return;
            Settings.Default.MainWindowState = WindowState.ToString();
            Settings.Default.Save();
        }

        private void GoPremiumButton_Click(object sender, RoutedEventArgs e)
        {
            Model.ExecuteGoPremiumCommand();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Model.ShowSettings();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel)
                return;
            Hide();
            Application.Current.Shutdown();
        }
    }
}
