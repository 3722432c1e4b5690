/*
 * First page when this version is already installed. Each command records the matching
 * InstallationMode and then asks the main window to plan the same engine action, so the mode is
 * already set when planning starts.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Almelio.Desktop.Installer.BootstrapperApplication.Enums;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
    /// <summary>
    /// First page when this version is already installed: repair or uninstall.
    /// </summary>
    public class MaintenanceWelcomeViewModel : ViewModelBase
    {
        public MaintenanceWelcomeViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            RepairCommand = new RelayCommand((param) =>
            {
                InstallationMode = InstallationMode.Repair;
                MainWindowViewModel.PlanAction(LaunchAction.Repair);
            });
            UninstallCommand = new RelayCommand((param) =>
            {
                InstallationMode = InstallationMode.Uninstall;
                MainWindowViewModel.PlanAction(LaunchAction.Uninstall);
            });
        }

        public ICommand RepairCommand { get; private set; }

        public ICommand UninstallCommand { get; private set; }
    }
}
