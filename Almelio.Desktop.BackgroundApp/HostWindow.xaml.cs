  /*
   * Main window: it shows the app-starting cursor until it has loaded, and it shuts down the whole
   * application when it closes.
   */
  using System.ComponentModel;
  using System.Security.Policy;
  using System.Windows.Forms.VisualStyles;
  using System.Windows.Input;
  using System.Windows;
  using NLog;

  namespace Almelio.Desktop.BackgroundApp
{
    /// <summary>
    /// Interaction logic for HostWindow.xaml
    /// </summary>
    public partial class HostWindow : Window
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public HostWindow()
        {
            Cursor = Cursors.AppStarting;
            // Subscribing before InitializeComponent ensures the handler is attached before the
            // window can load.
            Loaded += HostWindow_Loaded;
            InitializeComponent();
        }

        private void HostWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Cursor = null;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The window is hidden first so it disappears at once. Application.Current.Shutdown
            // then runs even if a Closing handler sets e.Cancel.
            Visibility = Visibility.Hidden;
            base.OnClosing(e);
            Application.Current.Shutdown();
        }
    }
}
