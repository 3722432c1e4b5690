using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Almelio.Desktop.Installer.BootstrapperApplication.Enums;
using Almelio.Desktop.Installer.BootstrapperApplication.Helpers;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;

namespace Almelio.Desktop.Installer.BootstrapperApplication
{
    /// <summary>
    /// Drives the setup. Detect picks the first page (install, maintenance, or the newer-version
    /// notice); a page's choice is planned and applied with progress shown; the apply status becomes
    /// the Model's FinalResult, and the finish page (silent runs: the end of apply) ends the run.
    /// The engine raises its events on its own thread. CurrentView holds page view models, which the
    /// window turns into views.
    /// </summary>
    public class MainWindowViewModel : NotifyPropertyChanged
    {
        // HRESULT of ERROR_INSTALL_USEREXIT: the result of a setup the user canceled.
        private const int UserExit = unchecked((int)0x80070642);

        private object _currentView;
        private bool _canceled;
        private bool _installed;
        private bool _newerInstalled;

        public MainWindowViewModel(Model model)
        {
            Model = model;
            State = BurnInstallationState.Initializing;
            InstallViewModel = new InstallViewModel(this);
            InstallationTypeViewModel = new InstallationTypeViewModel(this);
            ProgressViewModel = new ProgressViewModel(this);

            Bootstrapper.DetectBegin += (sender, e) => _installed = e.Installed;
            Bootstrapper.DetectRelatedBundle += (sender, e) => _newerInstalled |= e.Operation == RelatedOperation.Downgrade;
            Bootstrapper.DetectComplete += Bootstrapper_DetectComplete;
            Bootstrapper.PlanComplete += Bootstrapper_PlanComplete;
            Bootstrapper.ApplyBegin += (sender, e) => e.Result = Canceled ? Result.Cancel : Result.Ok;
            Bootstrapper.Progress += Bootstrapper_Progress;
            Bootstrapper.ApplyComplete += (sender, e) => Finish(e.Status);
        }

        public Model Model { get; private set; }

        public BootstrapperApplication Bootstrapper
        {
            get { return Model.Bootstrapper; }
        }

        /// <summary>The window handle the engine's apply is parented to.</summary>
        public IntPtr Hwnd { get; set; }

        public BurnInstallationState State { get; private set; }

        public InstallViewModel InstallViewModel { get; private set; }

        public InstallationTypeViewModel InstallationTypeViewModel { get; private set; }

        public ProgressViewModel ProgressViewModel { get; private set; }

        public object CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        /// <summary>
        /// Setting true cancels the setup: before apply the run ends at once with the user-exit
        /// result; during apply the engine is told to cancel and the run ends when apply completes;
        /// after apply the run just ends.
        /// </summary>
        public bool Canceled
        {
            get { return _canceled; }
            set
            {
                _canceled = value;
                if (!_canceled || State == BurnInstallationState.Applying)
                {
                    return;
                }
                if (State != BurnInstallationState.Applied && State != BurnInstallationState.Failed)
                {
                    Model.FinalResult = UserExit;
                }
                Exit();
            }
        }

        public void PlanAction(LaunchAction action)
        {
            Model.PlannedAction = action;
            State = BurnInstallationState.Applying;
            CurrentView = ProgressViewModel;
            Bootstrapper.Engine.Plan(action);
        }

        /// <summary>
        /// Ends the bootstrapper's dispatcher loop, after which Run quits with FinalResult. The end is
        /// queued, so it also holds when asked for before the loop runs (the window's start-up guards).
        /// </summary>
        public void Exit()
        {
            if (Bootstrapper.Dispatcher != null)
            {
                Bootstrapper.Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            if (Model.CmdLine.IsSilent)
            {
                PlanAction(LaunchAction.Install);
            }
            else if (_newerInstalled)
            {
                State = BurnInstallationState.Newer;
                InstallViewModel.InstallationMode = InstallationMode.DetectedNewer;
                CurrentView = InstallViewModel;
            }
            else if (_installed)
            {
                State = BurnInstallationState.Present;
                CurrentView = new MaintenanceWelcomeViewModel(this);
            }
            else
            {
                State = BurnInstallationState.NotPresent;
                CurrentView = InstallViewModel;
            }
        }

        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (Canceled)
            {
                Finish(UserExit);
            }
            else if (Hresult.Succeeded(e.Status))
            {
                Bootstrapper.Engine.Apply(Hwnd);
            }
            else
            {
                Finish(e.Status);
            }
        }

        private void Bootstrapper_Progress(object sender, ProgressEventArgs e)
        {
            ProgressViewModel.Percent = e.OverallPercentage;
            e.Result = Canceled ? Result.Cancel : Result.Ok;
        }

        private void Finish(int status)
        {
            Model.FinalResult = status;
            bool succeeded = Hresult.Succeeded(status);
            State = succeeded ? BurnInstallationState.Applied : BurnInstallationState.Failed;
            if (succeeded && Model.PlannedAction == LaunchAction.Uninstall)
            {
                AppInfo.RemoveRegistryValueOnUninstall();
                AppInfo.RemoveGuidesShownValueFromRegistry();
            }
            else if (succeeded && AppInfo.isFirstInstall())
            {
                AppInfo.SetIsFirstInstallValueToRegistry();
            }
            if (Model.CmdLine.IsSilent || Canceled)
            {
                Exit();
            }
            else
            {
                CurrentView = new FinishViewModel(this, Model.PlannedAction, succeeded);
            }
        }
    }
}
