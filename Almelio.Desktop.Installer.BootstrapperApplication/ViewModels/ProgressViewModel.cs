/*
 * Shown while the planned action runs; it exposes a percentage and a message that depends on the
 * action. Cancel only raises the main window's Canceled flag, and the actual stop happens when
 * that flag is next read.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
    /// <summary>
    /// Shown while the planned action is applied. Cancel makes the engine's next progress answer a cancel.
    /// </summary>
    public class ProgressViewModel : ViewModelBase
    {
        private int _percent;

        public ProgressViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            CancelCommand = new RelayCommand((param) =>
            {
                // Stops nothing by itself; it only sets the shared flag.
                MainWindowViewModel.Canceled = true;
            });
        }

        public int Percent
        {
            get { return _percent; }
            set
            {
                _percent = value;
                // Raised on every set, even when the value has not changed.
                OnPropertyChanged("Percent");
            }
        }

        public string Message
        {
            get
            {
                // PlannedAction is read on each access, not cached when the page is built. Any
                // action other than Repair and Uninstall gets the install wording.
                switch (MainWindowViewModel.Model.PlannedAction)
                {
                    case LaunchAction.Repair:
                        return "Please wait while Windows Installer repairs Almelio on your computer.";
                    case LaunchAction.Uninstall:
                        return "Please wait while Windows Installer removes Almelio from your computer.";
                    default:
                        return "Please wait while Windows Installer installs Almelio on your computer.";
                }
            }
        }

        public ICommand CancelCommand { get; private set; }
    }
}
