/*
 * Dialog window for creating an account, owned by the main window. It closes itself with a true
 * DialogResult when its own data context sends a "Close" notification through the default
 * messenger. It copies the password box into its CreateAccountModel on each change, and can be
 * dragged with the left mouse button.
 */
using System.Windows;
using System.Windows.Controls;
using Almelio.Desktop.BackgroundApp.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;

namespace Almelio.Desktop.BackgroundApp.Controls
{
	/// <summary>
	/// Interaction logic for CreateAccount.xaml
	/// </summary>
	public partial class CreateAccount : Window
	{
		public CreateAccount()
		{
			this.InitializeComponent();
            Owner = Application.Current.MainWindow;
            Messenger.Default.Register<NotificationMessage>(this, (nm) =>
                {
                    // Only a notification whose sender is this window's own data context closes
                    // it, so other dialogs sharing the messenger are not closed.
                    if (nm.Notification == "Close" && nm.Sender == DataContext)
                    {
                        DialogResult = true;
                        Close();
                    }
                });

            // A closed window must not take the next "Close" (DialogResult would throw).
            Closed += (s, e) => Messenger.Default.Unregister(this);

            MouseDown += CreateAccount_MouseDown;
		}

        private void PB_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox's password cannot be bound.
            ((CreateAccountModel)DataContext).Password = PB_Password.Password;
        }

        void CreateAccount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
                DragMove();
        }
	}
}
