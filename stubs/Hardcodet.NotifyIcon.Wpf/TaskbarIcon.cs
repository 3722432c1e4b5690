// Stand-in for Hardcodet.NotifyIcon.Wpf's TaskbarIcon, which the build's package feed does not serve. Written from
// the app's only use (Providers/NotificationService.cs): an App.xaml resource "NotifyIcon" of this type, fetched with
// FindResource and disposed at shutdown; App.xaml sets its Icon and handles TrayMouseDoubleClick. While it lives
// it shows the program's own icon (or the Icon set) in the notification area (through WinForms' NotifyIcon);
// Dispose removes it.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private System.Windows.Forms.NotifyIcon notifyIcon;

        public TaskbarIcon()
        {
            string exe = Assembly.GetEntryAssembly()?.Location;
            notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = string.IsNullOrEmpty(exe) ? SystemIcons.Application : Icon.ExtractAssociatedIcon(exe),
                Text = string.IsNullOrEmpty(exe) ? string.Empty : Path.GetFileNameWithoutExtension(exe),
                Visible = true
            };
            notifyIcon.DoubleClick += (s, e) => RaiseEvent(new RoutedEventArgs(TrayMouseDoubleClickEvent, this));
        }

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(Icon), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) =>
            {
                var taskbarIcon = (TaskbarIcon)d;
                if (taskbarIcon.notifyIcon != null && e.NewValue != null)
                    taskbarIcon.notifyIcon.Icon = (Icon)e.NewValue;
            }));

        /// <summary>The icon shown in the notification area.</summary>
        public Icon Icon
        {
            get { return (Icon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("TrayMouseDoubleClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>Raised when the icon is double-clicked.</summary>
        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        public void Dispose()
        {
            if (notifyIcon == null)
                return;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            notifyIcon = null;
        }
    }
}
