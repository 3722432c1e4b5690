/*
 * Loads events through the EventModel taken from the IoC container and shows them as tiles in a
 * ResizableListViewModel, newest first. Initialize starts an asynchronous fetch on a task,
 * OnGetEventsEnded collects the result, and FillEventList either builds a new list or inserts
 * tiles into the existing one by date on the UI thread. The constructor registers Messenger
 * handlers for movie-created, reinit, reload and hide notifications, and each of them acts on the
 * shared EventList. IsLoading gates Initialize and is cleared when filling finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.Media.Database;
using Almelio.Desktop.ReportingSystem;
using NLog;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    class EventsSimpleLayoutViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private ResizableListViewModel _eventList;
        private EventModel _eventModel;
        private bool _isLoading;
        private readonly Logger _log = NLog.LogManager.GetCurrentClassLogger();
        private ICommand _loadedCommand;
        public static int counter;
        /// <summary>
        /// When true, Initialize fetches even though IsLoading is false; the reload handler sets it
        /// only around its own call.
        /// </summary>
        public bool reinitWithoutLoading = false;
        public EventsSimpleLayoutViewModel()
        {
            // Set before Initialize so that its IsLoading check lets the first fetch start.
            IsLoading = true;
            _eventModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<EventModel>();
            Initialize();
            // Looks for in-progress tiles wrapped inside normal event tiles whose dedicated
            // session id, compared as a string, equals the movie's vsid, and resets the state of
            // the first match. Exceptions are logged instead of being thrown back into the
            // messenger.
            Messenger.Default.Register<WebApi.Objects.VideoItem>(this, NotificationType.MovieCreated, newmovie =>
            {
                try
                {
                    _log.Debug("Movie notification received vsid={0}", newmovie.vsid);
                    var list = EventList.ControlList.OfType<NormalEventTileViewModel>().Select(x => x.CurrentTileVM).OfType<InProgressEventTileViewModel>();
                    if (list.Any())
                    {
                        var matchMovies = list.Where(x => x.DedicatedSessionVsId.ToString() == newmovie.vsid);
                        if (matchMovies.Any())
                        {
                            _log.Debug("Event processed succesfully: vsid {0}", newmovie.vsid);
                            matchMovies.First().ResetState();
                        }
                    }
                }
                catch (Exception e)
                {

                    _log.Error(e.Message);
                }
            });
            // On REINIT_EVENTS the current list is cleaned up and dropped on the UI thread,
            // IsLoading is raised again and a fresh fetch starts. With EventList null,
            // FillEventList later takes its branch that builds a new list.
            Messenger.Default.Register<NotificationMessage>(this, nm =>
           {
               if (nm.Notification == Message.REINIT_EVENTS.Notification)
               {
                   DispatcherHelper.RunAsync(() =>
                   {
                       _log.Debug("Cleanup for events model");
                       if (EventList != null)
                       {
                           List<NormalEventTileViewModel> eventTileVM = EventList.ControlList.OfType<NormalEventTileViewModel>().ToList();
                           if (eventTileVM != null)
                           {
                               for (int i = 0; i < eventTileVM.Count(); i++)
                               {
                                   eventTileVM[i] = null;
                               }
                           }
                           EventList.Cleanup();
                           EventList = null;
                       }
                       IsLoading = true;
                       Initialize();
                   });
               }
           });
            // On RELOAD_EVENTS the existing tiles are kept and the returned events are merged into
            // them. The flag check happens synchronously inside Initialize before the task starts,
            // so resetting the flag right after the call is enough.
            Messenger.Default.Register<NotificationMessage>(this, nm =>
            {
                if (nm.Notification == Message.RELOAD_EVENTS.Notification)
                {
                    reinitWithoutLoading = true;
                    Initialize();
                    reinitWithoutLoading = false;
                }
            });
            // Removes the tile that sent the message. If that empties the list, a
            // MakeFirstMovieViewModel placeholder is inserted at the top.
            Messenger.Default.Register<NotificationMessage>(this, nm =>
            {
                if (nm.Notification == Message.HIDE_EVENT.Notification)
                {
                    if (EventList != null && EventList.ControlList != null)
                    {
                        DispatcherHelper.RunAsync(() =>
                        {
                            EventList.ControlList.Remove(nm.Sender as BaseEventTileViewModel);
                            if (EventList.ControlList.Count() == 0)
                            {
                                EventList.ControlList.Insert(0, new MakeFirstMovieViewModel());
                            }
                        });
                    }
                }
            });
        }

        public ResizableListViewModel EventList
        {
            get { return _eventList; }
            set
            {
                if (_eventList != value)
                {
                    _eventList = value;
                    RaisePropertyChanged("EventList");
                }
            }
        }

        public EventModel EventModel
        {
            get { return _eventModel; }
            set { _eventModel = value; }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public ICommand LoadedCommand
        {
            get { return _loadedCommand; }
            set
            {
                _loadedCommand = value;
                RaisePropertyChanged("LoadedCommand");
            }
        }

        /// <summary>
        /// Callback handed to BeginGetEventsAsync; it runs on whichever thread completes the call
        /// and passes the list straight to FillEventList.
        /// </summary>
        public void OnGetEventsEnded(IAsyncResult eventsFinished)
        {
            _log.Debug("On GetEvents finished...");
            List<Event> events = _eventModel.EndGetEventsAsync(eventsFinished);
            _log.Debug("{0} events retrieved from the event processor", events.Count());
            
            FillEventList(events);


        }

        /// <summary>
        /// The work runs on a BackgroundWorker, and changes to ControlList are sent to the UI
        /// dispatcher. With a non-empty list, each event is inserted at the slot
        /// GetPositionForInsert picks for its date. With no list or an empty one, a new list is
        /// built from the events sorted newest first.
        /// </summary>
        private void FillEventList(List<Event> events)
        {
            BackgroundWorker bw = new BackgroundWorker();
            
            bw.DoWork += (sender, e) =>
            {
                try
                {
                    if (EventList != null && EventList.ControlList.Count() >= 1)
                    {
                        var firstEmpty = EventList.ControlList.OfType<MakeFirstMovieViewModel>().FirstOrDefault();
                        // The placeholder is removed only when new tiles come in to replace it, so
                        // the screen is never left empty.
                        if (firstEmpty != null && events.Count > 0)
                        {
                            DispatcherHelper.RunAsync(() => EventList.ControlList.Remove(firstEmpty));
                        }

                        foreach (var newEvent in events)
                        {
                            // The position is computed inside the UI callback, so each insert sees
                            // the tiles added by earlier callbacks.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                int position = GetPositionForInsert(newEvent.EventDate);
                                EventList.ControlList.Insert(position, new NormalEventTileViewModel(newEvent));
                            });
                        }
                    }
                    else
                    {
                        EventList = new ResizableListViewModel(events.OrderByDescending(x => x.EventDate));
                    }

                    // Covers the case where the fetch returned nothing and the list is still
                    // empty: the placeholder goes in at the top.
                    if (EventList.ControlList.Count == 0)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(
                          () => EventList.ControlList.Insert(0, new MakeFirstMovieViewModel()));
                    }

                    // Reports the tile count at this moment for the RecentMostAffecting screen.
                    SendReport();
                }
                catch (Exception ee)
                {

                    _log.Error("Event retrieval  error: ", ee);
                }
                finally
                {
                    // Cleared in finally so the loading state ends even when filling throws. After
                    // this, Initialize fetches only when reinitWithoutLoading is set or IsLoading
                    // is raised again.
                    IsLoading = false;
                }
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Returns the index of the first event tile whose date is earlier than the given date,
        /// which keeps newest-first order. If no tile is older, the new tile goes at the end. For
        /// example, tiles dated 10, 8 and 5 with a new date of 7 give index 2, just before the tile
        /// dated 5. The index counts only BaseEventTileViewModel items.
        /// </summary>
        private int GetPositionForInsert(DateTime date)
        {
            if (EventList.ControlList.OfType<BaseEventTileViewModel>() == null)
                return 0;
            int index = EventList.ControlList.OfType<BaseEventTileViewModel>().ToList().FindIndex(item => (item.CurrentEventModel.AttachedEvent.EventDate < date));
            return index != -1 ? index : EventList.ControlList.Count;
        }

        /// <summary>
        /// Starts the fetch on a task-pool thread only when IsLoading or reinitWithoutLoading is
        /// set, and the result comes back through OnGetEventsEnded. If BeginGetEventsAsync throws,
        /// the error is logged and a message dialog is shown on the main window through the
        /// application dispatcher.
        /// </summary>
        public void Initialize()
        {
            lock (this)
            {
                
                if (IsLoading || reinitWithoutLoading)
                {
                    Task.Factory.StartNew(() =>
                   {
                       _log.Debug("Initializing simple layout");
                       try
                       {
                           _eventModel.BeginGetEventsAsync(null, OnGetEventsEnded, null);
                       }
                       catch (Exception ex)
                       {
                           _log.Error("Failed to retrieve events: ", ex);
                           System.Windows.Application.Current.Dispatcher.Invoke(
                               new Action(delegate
                                   {
                                       MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(
                                           (MahApps.Metro.Controls.MetroWindow)System.Windows.Application.Current.MainWindow,
                                           "Event page error", "Failed to retrieve events from server");
                                   }));
                       }
                   });


                }
            }

        }

        /// <summary>
        /// Does nothing when no list exists yet; otherwise it sends the current number of items in
        /// the list.
        /// </summary>
        public void SendReport()
        {
            if (EventList != null)
                Reporter.Instance.EventScreenReport(Screen.RecentMostAffecting, EventList.ControlList.Count);
        }

        /// <summary>
        /// Cleans up every item in the list before the base cleanup. The Cast needs each item to
        /// derive from ViewModelBase, otherwise it throws InvalidCastException.
        /// </summary>
        public override void Cleanup()
        {
            _log.Debug("Cleanup for events model");
            if (EventList != null)
            {
                foreach (var eventVM in EventList.ControlList.Cast<GalaSoft.MvvmLight.ViewModelBase>())
                {
                    eventVM.Cleanup();
                }
            }
            base.Cleanup();
        }
    }
}
