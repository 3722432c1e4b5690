using System.Windows;
using Almelio.Desktop.BackgroundApp.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    /// <summary>
    /// The login form ApiClient shows as a dialog; it closes on a "Close" message sent by its DataContext.
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
            DataContext = ViewModelLocator.Login;
            Messenger.Default.Register<NotificationMessage>(this, nm =>
            {
                // Setting DialogResult closes the dialog.
                if (nm.Notification == "Close" && nm.Sender == DataContext)
                    DialogResult = true;
            });
            Closed += (s, e) => Messenger.Default.Unregister(this);
        }

        private void PB_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox's password cannot be bound.
            ((LoginModel)DataContext).Password = PB_Password.Password;
        }

        private void CreateAccountLink_Click(object sender, RoutedEventArgs e)
        {
            var createAccount = new CreateAccount { DataContext = ViewModelLocator.CreateAccount };
            createAccount.Owner = this;
            // An account made there signs the user in, so the login form is done too.
            if (createAccount.ShowDialog() == true)
                DialogResult = true;
        }
    }
}
