using Almelio.Desktop.Installer.BootstrapperApplication.Enums;
using Almelio.Desktop.Installer.BootstrapperApplication.Helpers;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
    /// <summary>
    /// Base of the installer pages: each page reaches the setup through the main view model.
    /// </summary>
    public class ViewModelBase : NotifyPropertyChanged
    {
        public ViewModelBase(MainWindowViewModel mainWindowViewModel)
        {
            MainWindowViewModel = mainWindowViewModel;
        }

        public MainWindowViewModel MainWindowViewModel { get; private set; }

        public InstallationMode InstallationMode { get; set; }
    }
}
