// Stand-in for MahApps.Metro's MetroWindow: a plain WPF Window with the chrome switches the code sets.
// A plain window draws the system frame, so the switches act on WindowStyle and ResizeMode.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        private bool useNoneWindowStyle;
        private bool showTitleBar = true;
        private bool showMinButton = true;
        private bool showMaxRestoreButton = true;

        /// <summary>Maximized covers the whole screen, taskbar included (a frameless window does).</summary>
        public bool IgnoreTaskbarOnMaximize { get; set; }

        public bool ShowCloseButton { get; set; } = true;

        public bool UseNoneWindowStyle
        {
            get { return useNoneWindowStyle; }
            set { useNoneWindowStyle = value; UpdateChrome(); }
        }

        public bool ShowTitleBar
        {
            get { return showTitleBar; }
            set { showTitleBar = value; UpdateChrome(); }
        }

        public bool ShowMinButton
        {
            get { return showMinButton; }
            set { showMinButton = value; UpdateChrome(); }
        }

        public bool ShowMaxRestoreButton
        {
            get { return showMaxRestoreButton; }
            set { showMaxRestoreButton = value; UpdateChrome(); }
        }

        protected override void OnStateChanged(System.EventArgs e)
        {
            UpdateChrome();
            base.OnStateChanged(e);
        }

        private void UpdateChrome()
        {
            bool frameless = UseNoneWindowStyle || !ShowTitleBar
                || (IgnoreTaskbarOnMaximize && WindowState == WindowState.Maximized);
            WindowStyle = frameless ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            ResizeMode = ShowMaxRestoreButton ? ResizeMode.CanResize
                : ShowMinButton ? ResizeMode.CanMinimize : ResizeMode.NoResize;
        }
    }
}
