/*
 * The last installer page. It words the outcome from the launch action and the success flag, and
 * offers post-install options only after a successful Install. The options read and write Model
 * properties directly, with no local copy. Finish may start almelio.exe from the install folder
 * and always exits the installer window.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
    /// <summary>
    /// Last page: the outcome of the applied action. After a successful install it offers to launch
    /// Almelio, to run it on startup and to create a desktop shortcut; the choices go to the engine
    /// variables through the Model. Finish ends the run.
    /// </summary>
    public class FinishViewModel : ViewModelBase
    {
        private readonly LaunchAction _action;

        public FinishViewModel(MainWindowViewModel mainViewModel, LaunchAction action, bool succeeded)
            : base(mainViewModel)
        {
            _action = action;
            Succeeded = succeeded;
            FinishCommand = new RelayCommand((param) =>
            {
                // InstallDir is read when Finish is pressed, not when the page is built.
                string program = Path.Combine(MainWindowViewModel.Model.InstallDir, "almelio.exe");
                // ShowOptions comes first, so a launch choice still set on the Model never starts
                // the program after a repair, an uninstall or a failure. File.Exists keeps
                // Process.Start from being given a missing file.
                if (ShowOptions && LaunchAfterInstall && File.Exists(program))
                {
                    Process.Start(program);
                }
                MainWindowViewModel.Exit();
            });
        }

        public bool Succeeded { get; private set; }

        public bool ShowOptions
        {
            // Only a successful Install shows the options; Repair, Uninstall and any failure hide
            // them.
            get { return Succeeded && _action == LaunchAction.Install; }
        }

        public string Message
        {
            get
            {
                // Any action other than Repair and Uninstall gets the installation wording. For
                // example, Uninstall with succeeded false reads "Uninstall failed".
                switch (_action)
                {
                    case LaunchAction.Repair:
                        return Succeeded ? "Repair complete" : "Repair failed";
                    case LaunchAction.Uninstall:
                        return Succeeded ? "Uninstall complete" : "Uninstall failed";
                    default:
                        return Succeeded ? "Installation complete" : "Installation failed";
                }
            }
        }

        /// <summary>
        /// The setter raises no change notification; the Model alone holds the value.
        /// </summary>
        public bool LaunchAfterInstall
        {
            get { return MainWindowViewModel.Model.RunOnInstallExit; }
            set { MainWindowViewModel.Model.RunOnInstallExit = value; }
        }

        public bool RunOnStartup
        {
            get { return MainWindowViewModel.Model.RunOnStartup; }
            set { MainWindowViewModel.Model.RunOnStartup = value; }
        }

        public bool DesktopShortcut
        {
            get { return MainWindowViewModel.Model.NeedDesktopShortcut; }
            set { MainWindowViewModel.Model.NeedDesktopShortcut = value; }
        }

        public ICommand FinishCommand { get; private set; }
    }
}
