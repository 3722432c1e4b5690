/*
 * Serves event data through a Begin/End asynchronous pair built on a TaskCompletionSource,
 * alongside genre names from the API client and the device id. A request made before the event
 * processor is initialized waits for its next ExtractionCompleted, while a later request is
 * answered at once from EventsStore. In both paths only events marked IsNew are returned, the
 * callback receives the completed task, and SetOldEvents is called on the processor after the
 * callback has run.
 */
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.Media.Database;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Services.MonitoringSystems;

namespace Almelio.Desktop.BackgroundApp.Model
{
    internal class EventModel
    {
        private readonly IApiClient _apiClient;
        private readonly IDriveWatchdog _driveWatchdog;
        private readonly IFolderWatchdog _folderWatchdog;
        private readonly IEventProcessor _eventMng;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public bool IsEventsLoaded
        {
            // False when no processor was supplied; otherwise it is whatever the processor
            // reports.
            get { return _eventMng != null && _eventMng.IsInitialized; }
        }

        public int EventsNumber
        {
            get
            {
                if(_eventMng!=null)
                    return _eventMng.EventsStore.Count;
                return 0;
            }
        }

        public EventModel(IDriveWatchdog driveWatchdog, IFolderWatchdog folderWatchdog, IEventProcessor eventMng)
        {
            // Resolved from the container rather than injected, so IApiClient must be registered
            // before this constructor runs.
            _apiClient = SimpleIoc.Default.GetInstance<IApiClient>();
            _driveWatchdog = driveWatchdog;
            _driveWatchdog.DriveConnected += _driveWatchdog_DriveConnected;
            _driveWatchdog.DriveDisconnected += _driveWatchdog_DriveDisconnected;
            _folderWatchdog = folderWatchdog;
            _eventMng = eventMng;

            // Registers this object as the factory result, so later requests for EventModel from
            // the container return this instance.
            SimpleIoc.Default.Register(() => { return this; });

        }

        void _driveWatchdog_DriveConnected(object sender, DriveEventArgs e)
        {

        }

        void _driveWatchdog_DriveDisconnected(object sender, DriveEventArgs e)
        {

        }

        public IEnumerable<string> GetGenres()
        {
            return _apiClient.GetGenres().Select(x => { return x.name; });
        }

        public SessionResult EndManualSessionAsync(IAsyncResult r)
        {
            // Blocks until the task finishes; an IAsyncResult that is not a Task<SessionResult>
            // makes the cast yield null and the Result access throw.
            return (r as Task<SessionResult>).Result;
        }

        

        public void CancelManualSessionAsync( int vsid)
        {
        }

        public void EditManualSessionAsync( int vsid, SessionContent updatedData)
        {
        }


        public IAsyncResult BeginGetEventsAsync(object src, AsyncCallback callback, object asyncState)
        {
            _log.Debug("Request events started...");

            // The asyncState passed in becomes the task's AsyncState, so the caller gets it back
            // from the IAsyncResult.
            var tcs = new TaskCompletionSource<List<Event>>(asyncState);

            if (!_eventMng.IsInitialized)
            {
                _log.Debug("Waiting for ExtractionCompleted completion...");

                // The handler unsubscribes itself, so only the first ExtractionCompleted after this
                // call answers it.
                ExtactionCompletedEventHandler handler = null;
                // Runs on whichever thread raises ExtractionCompleted, so the callback and
                // SetOldEvents also run on that thread.
                handler = (object obj, IList<Event> e) =>
                {
                    _eventMng.ExtractionCompleted -= handler;
                    _log.Debug("ExtractionCompleted finished...");

                    tcs.TrySetResult(e.Where(x => x.IsNew).ToList());
                    callback(tcs.Task);
                    
					_eventMng.SetOldEvents();
                };
                _eventMng.ExtractionCompleted += handler;
            }
            else
            {
                _log.Debug("Setting value as events...");
                // In this branch the callback runs synchronously, before BeginGetEventsAsync
                // returns the task.
                tcs.TrySetResult(_eventMng.EventsStore.Where(x => x.IsNew).ToList());
                callback(tcs.Task);
                _eventMng.SetOldEvents();
            }

            return tcs.Task;
        }

        public List<Event> EndGetEventsAsync(IAsyncResult r)
        {
            _log.Debug("Request events finished...");
            // Result blocks while the request is still waiting for ExtractionCompleted.
            return (r as Task<List<Event>>).Result;
        }

        public string GetDeviceId()
        {
            return DeviceInfoService.Instance.DevId;
        }
    }
}
