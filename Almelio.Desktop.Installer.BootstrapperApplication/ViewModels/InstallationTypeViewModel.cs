/*
 * Lets the user choose between Typical and Custom setup. Next with Custom opens a new
 * SearchLocationsViewModel every time, while Typical records the Install mode and plans the
 * install at once. Back returns to the shared InstallViewModel kept by the main window.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Almelio.Desktop.Installer.BootstrapperApplication.Enums;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
    /// <summary>
    /// Typical installs at once with the bundle's search locations; Custom first shows the folder list.
    /// </summary>
    public class InstallationTypeViewModel : ViewModelBase
    {
        public enum InstallationType
        {
            Typical,
            Custom
        }

        public InstallationTypeViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            NextCommand = new RelayCommand((param) =>
            {
                if (SelectedType == InstallationType.Custom)
                {
                    MainWindowViewModel.CurrentView = new SearchLocationsViewModel(MainWindowViewModel);
                }
                else
                {
                    // The mode is set before PlanAction, so it already reads Install when planning
                    // starts.
                    InstallationMode = InstallationMode.Install;
                    MainWindowViewModel.PlanAction(LaunchAction.Install);
                }
            });
            BackCommand = new RelayCommand((param) =>
            {
                MainWindowViewModel.CurrentView = MainWindowViewModel.InstallViewModel;
            });
        }

        /// <summary>
        /// Defaults to Typical, the first enum member, until the view sets it.
        /// </summary>
        public InstallationType SelectedType { get; set; }

        public ICommand NextCommand { get; private set; }

        public ICommand BackCommand { get; private set; }
    }
}
