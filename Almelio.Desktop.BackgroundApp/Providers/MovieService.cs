/*
 * Polls the server on a timer for this device's videos and sorts each returned item by status into
 * processing, draft and done lists keyed by vsid. It sends Messenger notifications and toasts as a
 * video moves from processing to draft or error. Polling starts when IsAuthorized changes to true
 * and stops on a SignOut notification. The interval is POLL_INTERVAL normally and
 * SHORT_POLL_INTERVAL while any movie is in prcsMovies. The tick and ChangePollingInterval both
 * switch between the two. The constructor also registers the instance as IMovieService in
 * SimpleIoc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Controls.Balloons;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.ReportingSystem;
using NLog;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Almelio.Desktop.BackgroundApp.Helpers;
using Application = System.Windows.Application;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    class MovieService : IMovieService
    {

        #region max time interval in which DONE or DRAFT movies are returned

        /*This constant is very important in apply for free user to check their videos, uploaded trough web*/
        const long POLL_INTERVAL = 600000;

        #endregion

        #region time interval in which PRCS movies are returned

        /// <summary>
        /// 60000 ms is one minute, against 600000 ms (ten minutes) for POLL_INTERVAL.
        /// </summary>
        const long SHORT_POLL_INTERVAL = 60000;

        #endregion

        #region Polling timer

        /// <summary>
        /// 0 means the timer is stopped or not yet set, so any positive interval passed afterwards
        /// counts as a change and re-arms the timer.
        /// </summary>
        private long _currentTimeInterval;
        /// <summary>
        /// Created with due time -1, so it never fires before start(). Callbacks run on thread-pool
        /// threads; a tick that starts while another is running waits for it on tickLock.
        /// </summary>
        private readonly System.Threading.Timer requestToServerTimer;
        /// <summary>
        /// Initial and maximum count 1, so only one tick body runs at a time; WaitAsync queues
        /// later ticks without blocking a pool thread.
        /// </summary>
        private readonly SemaphoreSlim tickLock = new SemaphoreSlim(1, 1);

        #endregion

        #region Movies

        /// <summary>
        /// The lists act as seen-sets by vsid, so each video triggers its notification for a state
        /// once. They are not cleared by stop().
        /// </summary>
        IList<VideoItem> prcsMovies = new List<VideoItem>();
        IList<VideoItem> doneMovies = new List<VideoItem>();
        IList<VideoItem> draftMovies = new List<VideoItem>();

        #endregion

        #region Logging

        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Api Client

        private readonly IApiClient _apiClient;

        #endregion

        #region Polling request

        /// <summary>
        /// Field initializer, so the device code is read once at construction. Each poll asks for
        /// page 1 with up to 100 items of the four listed statuses, drafts included.
        /// </summary>
        private readonly MyVideosRequest _pollRequest = new MyVideosRequest()
        {
            device_code = SingletonBase<DeviceInfoService>.Instance.DevId,
            page = "1",
            sts = new[]
                      {
                          VIDEO_STATUS.DONE, 
                          VIDEO_STATUS.PRCS, 
                          VIDEO_STATUS.DRFT,
                          VIDEO_STATUS.ERR
                      },
            sz = 100,
            with_drafts = "1"
        };
        #endregion

        #region Constructor

        public MovieService(IApiClient apiClient)
        {
            _apiClient = apiClient;

            //init polling timer
            requestToServerTimer  = new System.Threading.Timer(
                (state) => requestToServertimer_Tick(state), null, -1, -1);

            // Any other notification text is ignored.
            Messenger.Default.Register<NotificationMessage>(this, (nm) =>
            {
                if (nm.Notification == "SignOut")
                {
                    _log.Debug("Stopping movie polling");
                    stop();
                }
            });

            // Only a change to true starts polling; false is ignored here.
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.PropertyChangedMessage<bool>>(this, (nm) =>
            {
                if (nm.PropertyName == "IsAuthorized" && nm.NewValue == true)
                {
                    _log.Debug("Starting movie polling");
                    start();
                }
            });

            // The factory returns this same object, so later resolutions of IMovieService get this
            // instance.
            SimpleIoc.Default.Register<IMovieService>(() =>
            {
                return this;
            });
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Change(0, newTimeout) fires a tick at once, then repeats every newTimeout ms. Calling
        /// this from inside a tick therefore queues another tick behind tickLock.
        /// </summary>
        public void ChangePollingInterval(long newTimeout = POLL_INTERVAL)
        {
            if (newTimeout <= 0)
                throw new ArgumentOutOfRangeException("newTimeout", newTimeout, "Timeout should be greater that 0");
            
            if(newTimeout != _currentTimeInterval)
            {
                // Keeps the short interval while movies are processing. For example, with two
                // items in prcsMovies and a request for 600000, it returns and the timer stays at
                // 60000.
                if (prcsMovies.Count > 0 && newTimeout == POLL_INTERVAL)
                    return;

                _log.Debug("Changing movie polling interval to {0} milliseconds", newTimeout);

                requestToServerTimer.Change(0, newTimeout);
                _currentTimeInterval = newTimeout;
            }
        }

        #endregion

        #region Private methods

        private void start()
        {
            //start polling; movies still processing since before stop() keep the short interval
            ChangePollingInterval(prcsMovies.Count > 0 ? SHORT_POLL_INTERVAL : POLL_INTERVAL);
        }
        
        public void stop()
        {
            //stop polling; the next start() then sets an interval again
            requestToServerTimer.Change(-1, -1);
            _currentTimeInterval = 0;
        }

        /// <summary>
        /// The timer does not await this async void method, so tickLock is what serializes
        /// overlapping ticks. Exceptions are caught inside.
        /// </summary>
        async private void requestToServertimer_Tick(object state)
        {
            await tickLock.WaitAsync();
            try
            {
                _log.Debug("Movie polling tick");

                var result = await _apiClient.GetMyMovies(_pollRequest);
                
                // A null response skips the whole update, including the per-movie status checks
                // below.
                if(result != null)
                {
                    //update movie lists
                    foreach(var item in result.items)
                    {
                        // Inside this switch, continue moves to the next item in the foreach, the
                        // same effect as break here.
                        switch (item.status)
                        {
                            case VIDEO_STATUS.PRCS:
                                if(prcsMovies.Any(x => x.vsid == item.vsid))
                                    continue;

                                _log.Debug("Movie in progress: vsid = {0}", item.vsid);

                                // Called before Add, which does not matter for the short interval
                                // since only requests for POLL_INTERVAL check the count.
                                ChangePollingInterval(SHORT_POLL_INTERVAL);

                                prcsMovies.Add(item);
                                Messenger.Default.Send(item, NotificationType.MovieInProcess);
                                break;

                            case VIDEO_STATUS.DRFT:
                                // A first-seen draft is announced with NotificationType.MovieDone,
                                // the same type used for finished movies.
                                if(!draftMovies.Any(x => x.vsid == item.vsid))
                                {
                                    _log.Debug("Movie draft: vsid = {0}", item.vsid);

                                    draftMovies.Add(item);
                                    Messenger.Default.Send(item, NotificationType.MovieDone);
                                }

                                if(prcsMovies.Any(x => x.vsid == item.vsid))
                                {
                                    _log.Debug("New Movie created: vsid = {0}", item.vsid);
                                    // Removing before the interval check lets
                                    // ChangePollingInterval accept POLL_INTERVAL once the last
                                    // processing movie is gone.
                                    prcsMovies.Remove(prcsMovies.Where(x => x.vsid == item.vsid).First());

                                    if(prcsMovies.Count == 0)
                                        ChangePollingInterval(POLL_INTERVAL);

                                    //cache new movie and thumb
                                    MovieCreated(item);
                                    //show notification balloon
                                    Messenger.Default.Send(item, NotificationType.MovieCreated);
                                    NotificationService.ShowNewMovieToast(new MovieNotificationViewModel(item));
                                }

                                break;

                            case VIDEO_STATUS.DONE:
                                if (doneMovies.Any(x => x.vsid == item.vsid))
                                    continue;

                                _log.Debug("Movie existing: vsid = {0}", item.vsid);
                                doneMovies.Add(item);
                                Messenger.Default.Send(item, NotificationType.MovieDone);

                                break;
                            // ERR items come back on every poll and are logged each time. The
                            // notification is shown only while the vsid is still in prcsMovies, so
                            // it appears once.
                            case VIDEO_STATUS.ERR:
                                _log.Error("Movie creation  error: vsid = {0}", item.vsid);
                                _log.Debug("count of movies in prcs {0}", prcsMovies.Count());
                                if (!prcsMovies.Any(x => x.vsid == item.vsid))
                                    break;
                                prcsMovies.Remove(prcsMovies.Where(x => x.vsid == item.vsid).First());

                                NotificationService.ShowErrorNotification(new ErrorNotificationViewModel(
                                    string.Format(Resources.MovieCreateError, item.title, Environment.NewLine)));

                                break;
                            case VIDEO_STATUS.INIT:
                                _log.Debug("Movie init state: vsid = {0}", item.vsid);
                                break;
                            case VIDEO_STATUS.CNCL:
                                _log.Debug("Movie canceled: vsid = {0}", item.vsid);
                                // FirstOrDefault so a cancelled vsid that was never tracked does
                                // not throw.
                                prcsMovies.Remove(prcsMovies.Where(x => x.vsid == item.vsid).FirstOrDefault());
                                break;
                            default:
                                _log.Error("Unknown video status: status id = {0}", item.status.ToString());
                                break;
                        }
                    }

                    //check progressed movies status
                    foreach (var item in prcsMovies.ToList())
                    {
                        var result_movie_status = await _apiClient.CheckVideoStatus(Convert.ToInt64(item.vsid));
                        if (result_movie_status.session_status == VIDEO_STATUS.ERR)
                        {
                            _log.Error("Movie creation  error: vsid = {0}", item.vsid);
                            _log.Debug("count of movies in prcs {0}", prcsMovies.Count());

                            Messenger.Default.Send(item, NotificationType.MovieError);

                            NotificationService.ShowErrorNotification(new ErrorNotificationViewModel(
                                    string.Format(Resources.MovieCreateError, item.title, Environment.NewLine)));

                            prcsMovies.Remove(prcsMovies.Where(x => x.vsid == item.vsid).First());
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                // The failed tick is only logged; the timer keeps its interval and the next tick
                // runs normally.
                _log.Error("MovieService polling exception:", ex);
            }
            finally
            {
                // Releasing in finally is required; a missed release would block every later tick
                // forever.
                tickLock.Release();
            }
        }

        /// <summary>
        /// Caches the video and its landscape thumbnail, then reports creation. It runs inside the
        /// tick, so the tick waits for the caching calls.
        /// </summary>
        private void MovieCreated(VideoItem item)
        {
            // The cache folder is %AppData%\Almelio\Cache.
            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Almelio", "Cache");
            var caching = new CacheService();

            // try to cache video file
            caching.MovieCache(item.url);

            // cache movie thumb, landscape
            caching.CacheFile(item.thumb_landscape, folderPath);

            // !!! REPORTING !!! begin
            Task.Run(() =>
            {
                // Started on the thread pool and not awaited, so reporting does not hold the tick
                // or tickLock.
                Reporter.Instance.MovieNotificationReport(MovieNotificationOperation.Created, null, item.vsid);
            });
            // !!! REPORTING !!! end
        }
        
        #endregion
    }
}
