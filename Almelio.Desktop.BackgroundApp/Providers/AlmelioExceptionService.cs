/*
 * Keeps one lazily created service instance that logs server exceptions and, when the exception
 * message contains 404 or 401, queues the login form onto the WPF dispatcher. OpenLoginForm opens
 * it only if no LoginView is already open. HideErrorPanel clears the main view model's error
 * message.
 */
using System;
using Almelio.Desktop.BackgroundApp.Helpers;
using System.Windows;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.Controls;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Providers
{
	class AlmelioExceptionService
	{
        #region Ctor

        public AlmelioExceptionService()
        {
        }

        #endregion

        private static AlmelioExceptionService _instance;
        private static object syncRoot = new Object();

        private readonly string RESPONSE404 = "404";
        private readonly string Response401 = "401";

        #region Logging

        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        #endregion

        public static AlmelioExceptionService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second null check inside the lock keeps two threads that both passed
                        // the first check from creating separate instances.
                        if (_instance == null)
                            _instance = new AlmelioExceptionService();
                    }
                }

                return _instance;
            }
        }

        private void OpenLoginForm()
        {
            //не открываем два окна входа
            if (!Utils.IsWindowOpened<LoginView>(String.Empty))
            {
                ViewModelLocator.Login.OpenLoginFormWithPanel();
            }
        }

        public void ShowException(Exception exc)
        {

            var message = String.Empty;
            if (exc.InnerException != null)
                message = exc.InnerException.Message;
            else
                message = exc.Message;

            _log.Error("Response from server: {0}", exc.Message);

            // A plain substring test on the outer message, while the inner exception's message is
            // only read into a local.
            if (exc.Message.Contains(RESPONSE404) || exc.Message.Contains(Response401))
            {
                // Queued on the application dispatcher so the window is created on the UI thread
                // from any caller thread; ShowException returns without waiting.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    OpenLoginForm();
                }));
            }
        }

        public void HideErrorPanel()
        {
            ViewModelLocator.Main.ErrorMessage = null;
        } 
		
	}
}
