using System.Collections.Specialized;
using System.Windows;

namespace Almelio.Desktop.BackgroundApp.Controls.Notifications
{
    /// <summary>
    /// The toast window: it sits in the bottom-right corner of the work area and hides when its
    /// list is empty.
    /// </summary>
    public partial class NotificationsControl : Window
    {
        public NotificationsControl()
        {
            InitializeComponent();
            SizeChanged += (s, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight;
            };
            DataContextChanged += (s, e) =>
            {
                var list = e.NewValue as NotificationListViewModel;
                if (list != null)
                    list.CustomNotificationList.CollectionChanged += CustomNotificationList_CollectionChanged;
            };
        }

        private void CustomNotificationList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (((System.Collections.ICollection)sender).Count == 0)
                Hide();
        }
    }
}
