/*
 * Holds the toasts shown in the notification window and listens on the default Messenger for
 * CLOSE_NOTIFICATION. The sender of that message is the toast to remove. The removal is sent to
 * the UI thread, because the collection is bound to the view.
 */
using System.Collections.ObjectModel;
using Almelio.Desktop.BackgroundApp.Helpers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace Almelio.Desktop.BackgroundApp.Controls.Notifications
{
    /// <summary>
    /// The toasts shown in the notification window; a toast's CLOSE_NOTIFICATION removes it.
    /// </summary>
    public class NotificationListViewModel : ViewModelBase
    {
        public ObservableCollection<ViewModelBase> CustomNotificationList { get; private set; }

        public NotificationListViewModel()
        {
            CustomNotificationList = new ObservableCollection<ViewModelBase>();
            Messenger.Default.Register<NotificationMessage>(this, nm =>
            {
                if (nm.Notification == Message.CLOSE_NOTIFICATION.Notification)
                    DispatcherHelper.CheckBeginInvokeOnUI(() => Remove(nm.Sender as ViewModelBase));
            });
        }

        public void Add(ViewModelBase notification)
        {
            CustomNotificationList.Add(notification);
        }

        public void Remove(ViewModelBase notification)
        {
            // Removing a toast that is not in the list leaves the collection unchanged.
            if (notification != null)
                CustomNotificationList.Remove(notification);
        }
    }
}
