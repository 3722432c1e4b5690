/*
 * Hosts the installer's custom WiX bootstrapper UI, and Run is its single entry point. Run allows
 * one interactive instance through a named mutex, builds the Model from the command line and
 * adjusts per-user registry flags. It then attaches engine handlers, starts detection, shows the
 * main window unless the run is silent, and blocks in the WPF message loop. When that loop ends,
 * Run releases the mutex and quits the engine with Model.FinalResult. The ResolveSource and
 * ExecuteFilesInUse handlers let the engine download payloads that have a download source and end
 * processes it reports as holding files.
 */
using System;
using System.Linq;
using System.Threading;
using Almelio.Desktop.Installer.BootstrapperApplication.Helpers;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Almelio.Desktop.RegistryHandler;

namespace Almelio.Desktop.Installer.BootstrapperApplication
{
    public class BootstrapperApplication : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication, IDisposable
    {
        /// <summary>
        /// Static so the mutex stays referenced, and so held, for the whole message loop. It is
        /// created only for a full-UI run, which is why it is checked for null before closing.
        /// </summary>
        private static Mutex singleInstanceWatcher;

        /// <summary>
        /// Captured from the thread that later runs the message loop, so code on other threads can
        /// post UI work onto it through this property.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool managed)
        {
        }

        protected override void Run()
        {
            this.Engine.Log(LogLevel.Standard, "Starting bootstrapper");
            this.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // Only full-UI runs check for a second instance; other display modes skip the mutex
            // entirely.
            if (Command.Display == Display.Full)
            {
                bool aIsNew;
                // Requests initial ownership. aIsNew is false when a mutex with this name already
                // exists in the session, meaning another interactive installer holds it.
                singleInstanceWatcher = new Mutex(true, "AlmelioInstaller", out aIsNew);
                if (!aIsNew)
                {
                    System.Windows.MessageBox.Show("Another instance of the installer is already running. You may only run one at a time.", "Installer already running", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    this.Engine.Log(LogLevel.Verbose, "Installer already running");
                    // Uses the TryAgain code as the exit status and returns before any model or
                    // window is built.
                    this.Engine.Quit(Convert.ToInt32(Result.TryAgain));
                    return;
                }
            }
            this.Engine.Log(LogLevel.Standard,String.Format("Command args  Run: {0}",String.Join(";",this.Command.GetCommandLineArgs())));
            Model aModel = new Model(this);

            // Cleared on every start and set again just below only when mixpanellog=true was
            // passed, so the flag follows the latest command line.
            Almelio.Desktop.Installer.BootstrapperApplication.Helpers.AppInfo.RemoveWriteMixPanelLogsValueOnUninstall();

            if (aModel.CmdLine.WithLogForMixPanel)
            {
                Almelio.Desktop.Installer.BootstrapperApplication.Helpers.AppInfo.SetMixPanelLogToRegistry();
            }

            // Only a true value is written; showonboarding=false leaves any stored registry
            // setting unchanged.
            if (aModel.CmdLine.ShowOnboarding)
            {
                CRegistryHandler.Instance.ShowOnboarding = aModel.CmdLine.ShowOnboarding;
            }            

            // Silent runs close the splash screen at once, because no window is shown in its
            // place.
            if (aModel.CmdLine.IsSilent)
            {
                this.Engine.CloseSplashScreen();
            }
            MainWindowViewModel aMainWindowVM = new MainWindowViewModel(aModel);
            // Handlers are attached before the engine is driven, so they are in place for the
            // callbacks that follow.
            this.ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>(this.BootstrapperApplication_ExecuteFilesInUse);
            this.ResolveSource += new EventHandler<ResolveSourceEventArgs>(this.BootstrapperApplication_ResolveSource);
            this.Engine.Detect();
            MainWindow aWindow = new MainWindow(aMainWindowVM);
            // In silent mode the window object is built but never shown; the message loop below
            // runs either way.
            if (!aMainWindowVM.Model.CmdLine.IsSilent)
            {
                this.Engine.Log(LogLevel.Verbose, "Creating Bootstrapper UI");
                aWindow.Show();
            }

            // Blocks until the dispatcher is shut down; the mutex release and engine exit below
            // happen only after that.
            System.Windows.Threading.Dispatcher.Run();
            if (singleInstanceWatcher != null)
                singleInstanceWatcher.Close();
            this.Engine.Log(LogLevel.Standard, String.Format("Installation finished with {0} result", aModel.FinalResult));
            // FinalResult is still the Model's initial -9999 if nothing set it during the run.
            this.Engine.Quit(aModel.FinalResult);
        }

        private void BootstrapperApplication_DetectUpdate(object sender, DetectUpdateEventArgs e)
        {
            this.Engine.Log(LogLevel.Verbose, String.Format("Potential update v{0} from '{1}'", e.Version, e.UpdateLocation));
            this.Engine.Log(LogLevel.Verbose, "Skip detect update");
            e.Result = Result.Cancel;
        }

        private void BootstrapperApplication_ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            this.Engine.Log(LogLevel.Standard, String.Format("Resolving download [{0}], local [{1}], packageID [{2}]", e.DownloadSource, e.LocalSource, e.PackageOrContainerId));

            // A payload with a download source is downloaded; without one the handler answers Ok.
            if (!String.IsNullOrEmpty(e.DownloadSource))
                e.Result = Result.Download;
            else
            {
                e.Result = Result.Ok;
            }
        }

        /// <summary>
        /// Entries that parse as integers are taken as process ids, and those processes are killed
        /// (one that has exited already is passed over); other entries are only logged. Result Ok lets execution go on.
        /// </summary>
        private void BootstrapperApplication_ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {

            foreach (string file in e.Files)
            {
                this.Engine.Log(LogLevel.Error, file + " is used , packageID = " + e.PackageId);
                int processId;
                if (int.TryParse(file, out processId))
                {
                    try
                    {
                        // The Process object is disposed right after Kill, so its handle is not
                        // kept.
                        using (System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(processId))
                            process.Kill();
                    }
                    // The process has exited since the engine listed it.
                    catch (ArgumentException) { }
                    catch (InvalidOperationException) { }
                }

                e.Result = Result.Ok;
            }
        }
    }
}
