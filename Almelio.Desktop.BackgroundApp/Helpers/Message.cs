/*
 * Holds shared NotificationMessage instances and enums for the app's MVVM Light messaging. Senders
 * may post these instances or new messages with the same text. The balloons, for example, send
 * CLOSE_NOTIFICATION's text with themselves as sender. Receivers match on the Notification string,
 * so each text has to stay distinct for its receivers to tell the messages apart.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    /// <summary>
    /// Messages sent through the default Messenger; receivers compare the Notification texts.
    /// </summary>
    public static class Message
    {
        public static readonly NotificationMessage RELOGIN = new NotificationMessage("Relogin");
        public static readonly NotificationMessage SIGNOUT = new NotificationMessage("SignOut");
        public static readonly NotificationMessage AUTHORIZE_AFTER_RECONNECT = new NotificationMessage("AuthorizeAfterReconnect");
        public static readonly NotificationMessage ACCOUNT_UPGRADED = new NotificationMessage("AccountUpgraded");
        public static readonly NotificationMessage SHOW_SCANNING = new NotificationMessage("ShowScanning");
        public static readonly NotificationMessage CLOSE_NOTIFICATION = new NotificationMessage("CloseNotification");
        public static readonly NotificationMessage DELETE_VIDEO_CANCELED = new NotificationMessage("DeleteVideoCanceled");
        public static readonly NotificationMessage HIDE_EVENT = new NotificationMessage("HideEvent");
        public static readonly NotificationMessage REINIT_EVENTS = new NotificationMessage("ReinitEvents");
        public static readonly NotificationMessage RELOAD_EVENTS = new NotificationMessage("ReloadEvents");
    }

    public enum MessageFromMessenger
    {
        Show_Scanning
    }

    /// <summary>
    /// Messenger tokens for movie state changes.
    /// </summary>
    public enum NotificationType
    {
        MovieInProcess,
        MovieDone,
        MovieCreated,
        MovieError
    }
}
