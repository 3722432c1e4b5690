using System.Windows;

namespace Almelio.Desktop.BackgroundApp.Controls.Notifications
{
    /// <summary>
    /// Asks before uploads in progress are cancelled: OK answers true, Cancel false.
    /// </summary>
    public partial class NotificationAboutActiveSessions : Window
    {
        public NotificationAboutActiveSessions()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
