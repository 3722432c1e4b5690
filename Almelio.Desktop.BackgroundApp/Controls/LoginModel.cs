/*
 * View-model data for the login and account-creation forms. LoginModel holds connection status,
 * username, password and email as bindable properties that raise change notifications.
 * CreateAccountModel reuses it unchanged, and the two event-argument classes carry entered
 * credentials, with email added for account creation.
 */
using System;
using GalaSoft.MvvmLight;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    public class LoginModel : ViewModelBase
    {
        #region Fields

        private string _connectionStatus;
        private string _username;
        private string _password;
        private string _email;

        #endregion

        #region Properties

        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                // Returning early on an equal value keeps a binding that writes back the same
                // string from raising a change notification.
                if (value == _connectionStatus) return;

                _connectionStatus = value;
                RaisePropertyChanged("ConnectionStatus");
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                if (value == _username) return;

                _username = value;
                RaisePropertyChanged("Username");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (value == _password) return;

                _password = value;
                RaisePropertyChanged("Password");
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                // Unlike the other setters, Email raises PropertyChanged even when the value has
                // not changed.
                _email = value; 
                RaisePropertyChanged("Email");
            }
        }

        #endregion
    }

    public class CreateAccountModel : LoginModel
    {

    }

    public class LoginEventArgs : EventArgs
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class CreateAccountEventArgs : LoginEventArgs
    {
        public string Email { get; set; }
    }
}
