using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Almelio.Desktop.BackgroundApp.WebApi;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    /// <summary>
    /// Provider to interact with login view. Only one login view can be active.
    /// </summary>
    class LoginService : ILoginService, IDisposable
    {
        #region Logging

        /// <summary>
        /// Log entries are tagged with this class's full name.
        /// </summary>
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Private data 

        private IApiClient _apiClient;
        Controls.LoginView _loginForm;

        #endregion

        #region Constructor & destructor

        public LoginService(IApiClient apiClient)
        {
            if (apiClient == null)
                throw new ArgumentNullException("ApiClient");
            _apiClient = apiClient;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Выводит диалоговое окно в новом потоке 
        /// !! Важно! Диалоговое окно одновременно может быть только одно !!
        /// </summary>
        /// <typeparam name="T">Тип окна для отображения</typeparam>
        /// <param name="dataContext">Контекст данных окна</param>
        /// <param name="onComplete">Обработчик результата</param>
        public void ShowDialogInNewThread<T>(
            object dataContext,
            Action<T> onComplete)
            where T : Window, new()
        {
            // The dialog gets its own STA thread and dispatcher. The caller waits on Join until
            // the window has closed and onComplete has returned.
            var thread = new Thread(
                () =>
                    {
                        _log.Debug("Try to show login window");
                        
                        // Create & install the new SynchronizationContext
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));

                        // Create a window instance, passing the supplied DataContext
                        // (since this happens on the new thread,
                        // and since it's a new instance, there is no issue with the fact
                        // that the rest of the instance was created on another thread.
                        var window = new T { DataContext = dataContext };
                        
                        // Set the window shut down on close
                        window.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);

                        // Create the native window
                        window.Show();

                        // Get the Handle
                        var handle = new WindowInteropHelper(window).Handle;

                        // Dispatcher.Run below returns only after the Closed handler shuts this
                        // thread's dispatcher down. onComplete then runs on this dialog thread,
                        // not on the caller's.
                        _log.Debug("Preparation finished");

                        // Start the dispatcher processing
                        Dispatcher.Run();

                        // At this point the dispatcher is done and the window is closed
                        onComplete(window);
                    });

            // Set the apartment state
            thread.SetApartmentState(ApartmentState.STA);

            // Make the thread a background thread
            thread.IsBackground = true;

            // Start the thread
            thread.Start();
            // This blocks the calling thread for as long as the dialog is open. Called from the UI
            // thread, it would stop that thread's message processing until the dialog closes.
            thread.Join();
        }

        public void Start() { }

        public void Stop()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                });
            }
            catch (Exception ex)
            {
                _log.Error("LoginService critical failure:", ex);
            }
        }

        #endregion

        public void Dispose() {

        }

    }
}
