/*
 * Holds the view models for the notification toasts: a scan in progress, a finished scan that says
 * whether new events were found, and an error text. All of them inherit Close. It posts
 * CLOSE_NOTIFICATION with the toast itself as sender, and the notification list removes the toast
 * by that sender.
 */
using System.Windows.Input;
using Almelio.Desktop.BackgroundApp.Helpers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Almelio.Desktop.BackgroundApp.Controls.Balloons
{
    /// <summary>
    /// A toast in the notification list; Close asks the list to remove it.
    /// </summary>
    public abstract class BalloonViewModel : ViewModelBase
    {
        private ICommand _close;

        public ICommand Close
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards.
                return _close ?? (_close = new RelayCommand(() =>
                    Messenger.Default.Send(new NotificationMessage(this, Message.CLOSE_NOTIFICATION.Notification))));
            }
        }
    }

    public class ScanningViewModel : BalloonViewModel
    {
        public string Message
        {
            get { return Properties.Resources.Scanning_Folders; }
        }
    }

    public class ScanCompletedViewModel : BalloonViewModel
    {
        public ScanCompletedViewModel(bool isNewEventsFound)
        {
            IsNewEventsFound = isNewEventsFound;
        }

        public bool IsNewEventsFound { get; private set; }

        public string Message
        {
            // Picks one of two resource texts by the flag passed to the constructor.
            get { return IsNewEventsFound ? Properties.Resources.Scan_Completed_New_Events : Properties.Resources.Scan_Completed_No_Events; }
        }
    }

    public class ErrorNotificationViewModel : BalloonViewModel
    {
        public ErrorNotificationViewModel(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; private set; }
    }
}
