/*
 * Hosts the installer's main window over a MainWindowViewModel. When the window initializes, it
 * checks that the current user is not a Guest and that the Windows volume has at least
 * ReservedSpace free, and offers to close the window if either check fails. Once loaded, it closes
 * the engine's splash screen, and when closed it shuts down the bootstrapper dispatcher. The
 * constructor creates the window handle and hands it to the view model. The title-bar buttons,
 * mouse dragging and the close prompt are handled here, and the close prompt reports the user's
 * choice through the view model's Canceled flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using MahApps.Metro.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MessageBox = System.Windows.MessageBox;

using Panel = System.Windows.Controls.Panel;
using Resources = System.Windows.Resources;

namespace Almelio.Desktop.Installer.BootstrapperApplication
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow(MainWindowViewModel viewModel)
        {
            // DataContext is set first because the Initialized handler casts it to
            // MainWindowViewModel to read engine variables.
            DataContext = viewModel;
            // Subscribed before InitializeComponent, which raises Initialized, so the privilege
            // and disk checks run during construction.
            Initialized += (sender, e) =>
            {
                if (IsUserGuest())
                {
                    if (MessageBoxResult.OK == MessageBox.Show("You do not have sufficient privileges to complete this installation for all users of\n the machine. Log on as administrator and then retry this installation", "Error", MessageBoxButton.OK))
                        this.Close();
                }
                var rootDrive = ((MainWindowViewModel)DataContext).Bootstrapper.Engine.StringVariables["WindowsVolume"];
                // First throws InvalidOperationException if no drive name equals the upper-cased
                // WindowsVolume value.
                var driveInfo = DriveInfo.GetDrives().Where(x => x.Name == rootDrive.ToUpper()).First();
                // TotalFreeSpace is in bytes, so ReservedSpace is compared as a byte count;
                // Convert.ToUInt32 throws on a non-numeric or out-of-range value.
                if (driveInfo.TotalFreeSpace < Convert.ToUInt32((DataContext as MainWindowViewModel).Bootstrapper.Engine.StringVariables["ReservedSpace"]))
                {
                    if (MessageBoxResult.OK == MessageBox.Show("Sorry, there is not enough free disk space to install Almelio. Please free up 50 MB and try again.", "Install error", MessageBoxButton.OK))
                        this.Close();
                }
            };
            // The splash screen stays up until the window has been laid out and rendered.
            Loaded += (sender, e) => viewModel.Model.Engine.CloseSplashScreen();
            Closed += (sender, e) => viewModel.Model.Bootstrapper.Dispatcher.InvokeShutdown();
            MouseDown += MainWindow_MouseDown;
            InitializeComponent();
            // EnsureHandle creates the Win32 handle without showing the window, so the view model
            // has it before display.
            viewModel.Hwnd = new WindowInteropHelper(this).EnsureHandle();
        }

        // allow window drag by mouse
        void MainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence both checks.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        public bool IsUserGuest()
        {
            
            // Any failure to read the identity counts as not Guest, so after logging the error the
            // installation goes on.
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(user);
                return principal.IsInRole(WindowsBuiltInRole.Guest);
            }
            catch (UnauthorizedAccessException ex)
            {
                ((MainWindowViewModel)DataContext).Bootstrapper.Engine.Log(LogLevel.Error, string.Format("Cant obtain user role: {0}", ex.Message));
                return false;
            }
            catch (Exception ex)
            {
                ((MainWindowViewModel)DataContext).Bootstrapper.Engine.Log(LogLevel.Error, string.Format("Unknown exception: {0}", ex.Message));
                return false;
            }
        }

        public void SetWaitingCursor()
        {
            Cursor = System.Windows.Input.Cursors.AppStarting;
        }

        public void ClearCursor()
        {
            // Null clears the local cursor, so the window falls back to its default.
            Cursor = null;
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            ((MainWindowViewModel)DataContext).Bootstrapper.Engine.Log(LogLevel.Standard, "MainWindow is closing");
            lock (this)
            {
                // The answer is recorded in the view model's Canceled flag, true for Yes and false
                // for No.
                if (MessageBoxResult.Yes == MessageBox.Show("Do you want to cancel the installation process?", "Cancel", MessageBoxButton.YesNo))
                {
                    ((MainWindowViewModel)DataContext).Canceled = true;
                    e.Cancel = true;
                }

                else
                {
                    ((MainWindowViewModel)DataContext).Canceled = false;
                    e.Cancel = true;
                }
            }
        }

        private void PART_CLOSE_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PART_MAXIMIZE_RESTORE_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Normal, including Minimized, goes back to Normal.
            if (
               WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        private void PART_MINIMIZE_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
    }
}
