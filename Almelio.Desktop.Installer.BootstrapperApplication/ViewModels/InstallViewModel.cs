using System.Windows.Input;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
    /// <summary>
    /// Welcome page, shown when Almelio is absent or a newer version is installed
    /// (InstallationMode DetectedNewer). Next goes on to the installation type, Back leaves setup.
    /// </summary>
    public class InstallViewModel : ViewModelBase
    {
        public InstallViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            NextCommand = new RelayCommand((param) =>
            {
                MainWindowViewModel.CurrentView = MainWindowViewModel.InstallationTypeViewModel;
            });
            BackCommand = new RelayCommand((param) =>
            {
                MainWindowViewModel.Canceled = true;
            });
        }

        public ICommand NextCommand { get; private set; }

        public ICommand BackCommand { get; private set; }
    }
}
