using System.Windows.Input;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Helpers;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    public delegate void CredentialsSubmittedEventHandler(object sender, LoginEventArgs e);

    public delegate void CreateAccountRequestedEventHandler(object sender, CreateAccountEventArgs e);
}

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    /// <summary>
    /// The login form: Submit hands the credentials to ApiClient, which answers with
    /// notifyWindowToClose or notifyWindowToError.
    /// </summary>
    public class LoginViewModel : LoginModel
    {
        public event CredentialsSubmittedEventHandler CredentialsSubmitted;

        public ICommand Submit { get; private set; }

        public LoginViewModel()
        {
            Submit = new RelayCommand(() =>
            {
                ConnectionStatus = null;
                var handler = CredentialsSubmitted;
                if (handler != null)
                    handler(this, new LoginEventArgs { Username = Username, Password = Password });
            });
        }

        public void ClearSubscribers()
        {
            CredentialsSubmitted = null;
        }

        /// <summary>
        /// The login window closes on a "Close" message sent by its DataContext. ApiClient calls this
        /// and notifyWindowToError from pool threads, so both go through the UI dispatcher.
        /// </summary>
        public void notifyWindowToClose()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => Messenger.Default.Send(new NotificationMessage(this, "Close")));
        }

        public void notifyWindowToError(string message)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => ConnectionStatus = message);
        }

        /// <summary>
        /// ApiClient signs in with the saved user, or opens the login window with its handlers.
        /// </summary>
        public void OpenLoginFormWithPanel()
        {
            Messenger.Default.Send(Message.RELOGIN);
        }
    }

    public class CreateAccountViewModel : CreateAccountModel
    {
        public event CreateAccountRequestedEventHandler CreateAccountRequested;

        public ICommand Submit { get; private set; }

        public CreateAccountViewModel()
        {
            Submit = new RelayCommand(() =>
            {
                ConnectionStatus = null;
                var handler = CreateAccountRequested;
                if (handler != null)
                    handler(this, new CreateAccountEventArgs { Username = Username, Password = Password, Email = Email });
            });
        }

        public void ClearSubscribers()
        {
            CreateAccountRequested = null;
        }

        public void notifyWindowToClose()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => Messenger.Default.Send(new NotificationMessage(this, "Close")));
        }

        public void notifyWindowToError(string message)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => ConnectionStatus = message);
        }
    }
}
