/*
 * Shows the app's toast notifications by adding view models to one shared
 * NotificationListViewModel, which is the DataContext of a single NotificationsControl, and then
 * showing and activating that control. All state is static and is built by the static constructor
 * on first use, so the "NotifyIcon" application resource must exist by then. Each Show method
 * switches to the WPF dispatcher before it touches the shared list, and CloseNotification removes
 * entries the same way. Close disposes the tray icon and closes the control.
 * NotifyAboutActiveSessions asks the user before valid pipeline sessions are cancelled.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Controls.Balloons;
using Almelio.Desktop.BackgroundApp.Controls.Notifications;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.View;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    using Properties;
    public class NotificationService
    {
        private const string NOTIFY_ICON_RESOURCE_NAME = "NotifyIcon";
        private static readonly Logger _log;
        private static TaskbarIcon _trayAgent;

        /// <summary>
        /// View model container
        /// </summary>
        private static NotificationListViewModel notifications;

        /// <summary>
        /// Main toast control
        /// </summary>
        private static NotificationsControl notificationsControl;


        /// <summary>
        /// Runs once, before the first member access; if FindResource throws because the key is
        /// missing, every later use of the class fails with a TypeInitializationException.
        /// </summary>
        static NotificationService() {
            _log = LogManager.GetCurrentClassLogger();
            _log.Debug("Initializing notifcation service");
            _trayAgent = (TaskbarIcon)Application.Current.FindResource(NOTIFY_ICON_RESOURCE_NAME);

            notifications = new NotificationListViewModel();
            notificationsControl = new NotificationsControl();
            notificationsControl.DataContext = notifications;
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or catch its exceptions; the
        /// await resumes only after the dispatcher has run the action at Render priority.
        /// </summary>
        public static async void ShowNewMovieToast(MovieNotificationViewModel movie) {
            _log.Debug("Showing movie toast for \"{0}\" new video", movie.Movie.title);

            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => {
                _log.Debug("Start show movie toast for {0}", movie.Movie.title);

                var view = new MovieBalloon() {
                    DataContext = movie
                };

                notifications.Add(movie);
                OpenNotification();

                _log.Debug("Showed movie toast for {0}", movie.Movie.title);
            }));
        }

        public static async void ShowScanningToast(ScanningViewModel model) {
            // Send is the highest dispatcher priority, so this action runs ahead of any queued
            // movie, completion or error toasts.
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => {

                // If scanning state notification already shows - remove it and display a new one
                var scanNotifications = notifications.CustomNotificationList
                    .Where(x => x is ScanningViewModel || x is ScanCompletedViewModel).ToList();

                // ToList copied the matches, so removing them from the live list inside this loop
                // does not disturb the iteration.
                for (int i = 0; i < scanNotifications.Count(); i++) {
                    if (scanNotifications.ElementAt(i) != null)
                        notifications.Remove(scanNotifications.ElementAt(i));
                }


                var view = new ScanProcessBalloon() {
                    DataContext = model
                };

                notifications.Add(model);

                OpenNotification();
            }));
        }

        public static async void ShowScanningCompleteToast(ScanCompletedViewModel model) {
            // Unlike the scanning toast, this adds its entry without clearing older ones, so a
            // completed entry can sit beside a scanning one until ShowScanningToast runs again.
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                var view = new ScanCompletedBalloon() {
                    DataContext = model
                };

                notifications.Add(model);

                OpenNotification();
            }));
        }

        public static async void ShowErrorNotification(ErrorNotificationViewModel model) {
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                _log.Debug("Show error");
                // Only the entries already listed are checked, not the incoming model. If any
                // listed error message contains "connection", the new error is dropped whatever
                // its own text says; for example, while one connection error is showing, a later
                // file error is not added.
                var errorNotifications = notifications.CustomNotificationList
                    .Where(x =>
                    {
                        return x is ErrorNotificationViewModel && (x as ErrorNotificationViewModel).ErrorMessage.Contains("connection");
                    });

                if (errorNotifications == null || errorNotifications.Count() < 1)
                {
                    var view = new MovieErrorBalloon()
                    {
                        DataContext = model
                    };

                    notifications.Add(model);

                    OpenNotification();
                }


            }));
        }

        private static void OpenNotification() {
            notificationsControl.Show();
            notificationsControl.Activate();
        }

        /// <summary>
        /// Removes only the first listed model of type T. When vsid is given, the match is by
        /// Movie.vsid, so T must then be MovieNotificationViewModel or a subclass of it.
        /// </summary>
        public static async void CloseNotification<T>(string vsid = null) where T : ViewModelBase
        {
			// DispatcherHelper.RunAsync requires DispatcherHelper.Initialize to have been called
			// on the UI thread beforehand.
			await DispatcherHelper.RunAsync(()=> {
				T model;
				if (vsid == null) {
					model = notifications.CustomNotificationList
						.Where(x =>
						{
							return x is T;
						}).FirstOrDefault() as T;
				}
				else {
					model = notifications.CustomNotificationList
						.Where(x => x is T && (x as MovieNotificationViewModel).Movie.vsid == vsid).FirstOrDefault() as T;
				}
				notifications.Remove(model);
			});
        }

        /// <summary>
        /// Meant for shutdown: both the tray icon and the shared control are finished with, and
        /// nothing in this class recreates them.
        /// </summary>
        public static void Close() {
            _trayAgent.Dispose();
            notificationsControl.Close();
        }

        /// <summary>
        /// Show notifiction about upcoming data loss
        /// </summary>
        /// <returns>Cancel operation or not</returns>
        public static async Task<bool> NotifyAboutActiveSessions() {
            // Starts as true, so when no valid session exists the method still calls
            // CancelActiveSessions and returns true without asking the user.
            bool result = true;
            bool hasActiveSessions = false;
            await Task.Run(async () => {
                // The Any check runs under a lock on the collection itself, and the lock is
                // released before the await, since C# does not allow awaiting inside a lock.
                lock (SessionPipeline.ActiveSessions)
                    hasActiveSessions = SessionPipeline.ActiveSessions.Any(x => x.IsSessionValid);
                await DispatcherHelper.RunAsync(() => {
                    if (hasActiveSessions) {
                        NotificationAboutActiveSessions notification = new NotificationAboutActiveSessions();
                        notification.DataContext = new NotificationViewModel(string.Empty, Resources.Notification_About_Active_Sessions, Resources.Wait);
                        // Value requires a non-null dialog result; false leaves the sessions
                        // running and is returned to the caller.
                        result = notification.ShowDialog().Value;
                    }
                });

                if (result) {
                    SessionPipeline.CancelActiveSessions();
                }
            });

            return result;
        }
    }
}
