/*
 * Keeps the user's movie tile list and its paging state in step with the server and with messages
 * sent from elsewhere in the app. The constructor registers messenger handlers. An authorization
 * change to true loads page 1 through LoadMovies. Scrolling to the end sets PageEnded, which pulls
 * later pages through GetNextPage. In-process, created, done and error notifications add, replace,
 * move or remove individual tiles. Collection changes are routed through DispatcherHelper onto the
 * UI thread. When the list would be empty, a single "make first movie" placeholder tile stands in
 * for movies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using NLog;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    internal class MyMoviesViewModel : ViewModelBase
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Before a list is assigned, the getter returns a new empty ResizableListViewModel on
        /// every read and never stores it in the field, so each such read yields a separate list.
        /// </summary>
        public ResizableListViewModel MovieList
        {
            get
            {
                if (_movieList == null)
                {
                    return new ResizableListViewModel();
                }
                return _movieList;
            }
            set
            {
                _movieList = value;
                RaisePropertyChanged("MovieList");
            }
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

        public bool IsDuringMyMoviesLoadedErrorOccured { get; set; }

        public string CurrentLoadStatus
        {
            get { return _currLoadStatus; }
            set
            {
                _currLoadStatus = value;
                RaisePropertyChanged("CurrentLoadStatus");
            }
        }

        /// <summary>
        /// CurrentPage and NumPages are overwritten from each server response. GetNextPage compares
        /// them to decide whether another page exists.
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }

        public int NumPages
        {
            get { return _numPages; }
            set
            {
                _numPages = value;
                RaisePropertyChanged("NumPages");
            }
        }


        private MovieModel _movieModel;
        public bool IsFromSummary = false;

        private ResizableListViewModel _movieList;

        public bool IsMovieError = false;
        private bool _isLoading;
        private string _currLoadStatus;
        private int _currentPage;
        private int _numPages;
        private bool pageEnded;
        /// <summary>
        /// Static, so the value is shared by every instance of this view model. It holds the page
        /// number last requested, and 0 means no page is held back.
        /// </summary>
        private static int nextPageFilter;

        /// <summary>
        /// Setting true starts a page fetch, which is not awaited, before the change notification
        /// is raised. Setting false only records the value.
        /// </summary>
        public bool PageEnded
        {
            get { return pageEnded; }
            set
            {
                pageEnded = value;
                if (value)
                {
                    GetNextPage();
                }
                RaisePropertyChanged("PageEnded");
            }
        }

        /// <summary>
        /// The method is async void, so the catch block is the only place its failures surface.
        /// Example: with CurrentPage 2 and NumPages 5, page 3 is fetched unless nextPageFilter is
        /// already 3. With CurrentPage 5 and NumPages 5, page 6 exceeds NumPages and nothing
        /// happens.
        /// </summary>
        async void GetNextPage()
        {
            try
            {
                int nextPage = CurrentPage + 1;
                if (nextPage <= NumPages && nextPage != nextPageFilter)
                {
                    // Set before the request, so a repeat call while it is awaited is skipped.
                    nextPageFilter = nextPage;
                    MyVideoResponse movies = await _movieModel.GetMyMovies(nextPage);
                    CurrentPage = movies.curr_page;
                    NumPages = movies.num_pages;
                    // The new tiles are appended on the UI thread, after any tiles already
                    // present.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        foreach (VideoItem item in movies.items)
                        {
                            MovieList.ControlList.Add(new MovieTileViewModel(item));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to retrieve user movies", ex);
                // Cleared when the fetch throws, so a failed page can be asked for again.
                nextPageFilter = 0;
            }
        }

        /// <summary>
        /// IsLoading starts true and stays true until a successful load or a sign-in reload sets it
        /// false.
        /// </summary>
        public MyMoviesViewModel()
        {
            IsLoading = true;
            ConstructorAction();
        }

        /// <summary>
        /// Only page 1 is requested here. Later pages come from GetNextPage. A null response or an
        /// empty item list produces a fresh list holding just the placeholder tile. If the call
        /// throws, the error is only logged, the list is left as it was, and IsLoading is not
        /// cleared.
        /// </summary>
        public async Task LoadMovies()
        {
            if (_movieModel == null)
                throw new ArgumentException("_movieModel");

            try
            {
                MyVideoResponse movies = await _movieModel.GetMyMovies(1);

                if (movies != null)
                {
                    _log.Debug("Parse {0} movies", movies.items.Count());

                    CurrentPage = movies.curr_page;
                    NumPages = movies.num_pages;
                    if (movies.items.Count() == 0)
                    {
                        MovieList = new ResizableListViewModel();
                        AddFirstEmptyMovie();
                    }
                    else
                    {
                        // This replaces the whole list object, so any tiles held by the previous
                        // list are dropped.
                        MovieList = new ResizableListViewModel(movies.items.ToList());
                    }
                }
                else
                {
                    MovieList = new ResizableListViewModel();
                    AddFirstEmptyMovie();
                }
                IsLoading = false;
            }
            catch (Exception ex)
            {
                _log.Error("Error retrieving movies: ", ex);
            }
        }

        private void ConstructorAction()
        {
            _movieModel = new MovieModel();

            // In-process notifications are queued with RunAsync. The created, done and error
            // handlers below use CheckBeginInvokeOnUI instead, which runs at once when already on
            // the UI thread.
            Messenger.Default.Register<VideoItem>(this, NotificationType.MovieInProcess, item =>
            {
                _log.Debug("Movie in process received");
                DispatcherHelper.RunAsync(() =>
                    {
                        AddNewMovieInProcess(item);
                    });
            });

            Messenger.Default.Register<VideoItem>(this, NotificationType.MovieCreated, item =>
            {
                _log.Debug("Movie created received");
                DispatcherHelper.CheckBeginInvokeOnUI(() => NewMovieCreated(item));
            });
            Messenger.Default.Register<VideoItem>(this, NotificationType.MovieDone, item =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => MovieDone(item));
            });
            Messenger.Default.Register<VideoItem>(this, NotificationType.MovieError, item =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => DeleteMovieFromListByVsid(item.vsid));
            });
            // This handler receives every boolean property-change message, so it acts only when
            // the property name is IsAuthorized.
            Messenger.Default.Register<PropertyChangedMessage<bool>>(this, async msg =>
            {
                _log.Debug("IsAuthorized received {0}", msg.NewValue);
                if (msg.PropertyName.Equals("IsAuthorized"))
                {
                    await DispatcherHelper.RunAsync(async () =>
                          {
                              if (msg.NewValue)
                              {
                                  _log.Debug("Start movie loading");
                                  await LoadMovies();
                                  IsLoading = false;
                                  _log.Debug("Finish movie loading");
                                  // Clears the filter, so that every page after the reloaded first
                                  // one can be fetched again.
                                  nextPageFilter = 0;
                              }
                              else
                              {
                                  IsLoading = true;
                                  if (MovieList != null && MovieList.ControlList != null)
                                  {
                                      MovieList.ControlList.Clear();
                                  }
                              }
                          });

                }
            });
            // A SignOut notification performs the same reset through ClearMovieList.
            Messenger.Default.Register<NotificationMessage>(this, async nm =>
            {
                if (nm.Notification == "SignOut")
                {
                    await DispatcherHelper.RunAsync(ClearMovieList);
                }
            });
        }

        #region AddMoview

        /// <summary>
        /// The count is checked inside the dispatched action, so a placeholder is added only if the
        /// list is still empty when the action runs.
        /// </summary>
        public void AddFirstEmptyMovie()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (MovieList.ControlList.Count == 0)
                {
                    MovieList.ControlList.Add(new MakeFirstMovieViewModel());
                }
            });
        }

        /// <summary>
        /// Only the first placeholder found is removed. The check runs on the UI thread, after any
        /// insert that preceded the call.
        /// </summary>
        public void RemoveFirstEmptyMovie()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (MovieList.ControlList.Count > 0)
                {
                    MakeFirstMovieViewModel makeFirstTile =
                        MovieList.ControlList.OfType<MakeFirstMovieViewModel>().FirstOrDefault();
                    if (makeFirstTile != null)
                    {
                        _log.Debug("Remove empty tile");
                        MovieList.ControlList.Remove(makeFirstTile);
                    }
                }
            });
        }

        /// <summary>
        /// Called on the UI thread. The in-progress tile with the same vsid is replaced by a
        /// finished tile at the same position. Inserting at the tile's index pushes the old tile
        /// down by one, and the following Remove then drops it. Example: an in-progress tile at
        /// index 2 gets the new tile at 2, moves to 3, and is then removed.
        /// </summary>
        public void NewMovieCreated(VideoItem item)
        {
            MovieInProgressTileViewModel tile =
                MovieList.ControlList.OfType<MovieInProgressTileViewModel>()
                    .Where(p => p.MovieVsid == item.vsid)
                    .FirstOrDefault();
            if (tile != null)
            {
                // Insert element before movie in progress
                MovieList.ControlList.Insert(MovieList.ControlList.IndexOf(tile), new MovieTileViewModel(item));
                MovieList.ControlList.Remove(tile);
            }
            // if no movies in process set slowest interval
            if (MovieList.ControlList.OfType<MovieInProgressTileViewModel>().Count() == 0)
            {
                SimpleIoc.Default.GetInstance<IMovieService>().ChangePollingInterval(600000L);
            }
        }

        /// <summary>
        /// The query is lazy and is re-run by Count and First. It still finds the same tile after
        /// the move, because the match is by vsid. The matched tile is moved to the last slot, and
        /// then its Movie is replaced with the new item. Example: in a list of four, a tile at
        /// index 1 ends at index 3.
        /// </summary>
        public void MovieDone(VideoItem item)
        {
            IEnumerable<MovieTileViewModel> movieTileViewModel =
                MovieList.ControlList.OfType<MovieTileViewModel>().Where(x => x.Movie.vsid == item.vsid);
            if (movieTileViewModel != null && movieTileViewModel.Count() > 0) // if find movie
            {
                _log.Debug("Change status for {0}", item.title);
                MovieList.ControlList.Move(MovieList.ControlList.IndexOf(movieTileViewModel.First()), MovieList.ControlList.Count - 1);
                movieTileViewModel.First().Movie = item;
            }
        }

        /// <summary>
        /// A repeat notification for a vsid already shown only refreshes that tile's Movie. A new
        /// vsid is placed at the top of the list, and any placeholder is then removed.
        /// </summary>
        public void AddNewMovieInProcess(VideoItem video)
        {
            var movieInProgressTileViewModel =
                MovieList.ControlList.OfType<MovieInProgressTileViewModel>()
                    .Where(p => p.MovieVsid == video.vsid)
                    .FirstOrDefault();
            if (movieInProgressTileViewModel != null)
            {
                movieInProgressTileViewModel.Movie = video;
            }
            else
            {
                MovieList.ControlList.Insert(0, new MovieInProgressTileViewModel(video));
                RemoveFirstEmptyMovie();
            }
        }

        /// <summary>
        /// Targets in-progress tiles whose MovieVsid is null. The lazy query is run again inside
        /// the dispatched action, so the tile removed is the first match at that time.
        /// </summary>
        public void DeleteErrorMovie()
        {
            var movieToDelete =
                MovieList.ControlList.OfType<MovieInProgressTileViewModel>().Where(x => x.MovieVsid == null);
            if (movieToDelete != null && movieToDelete.Count() > 0)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    MovieList.ControlList.Remove(movieToDelete.First());
                    AddFirstEmptyMovie();
                });
            }
        }

        /// <summary>
        /// The matching tile is found now, while the removal runs on the UI thread. After the
        /// removal, the placeholder is restored if the list is empty. The polling interval is
        /// changed once no in-progress tiles remain, matching NewMovieCreated.
        /// </summary>
        public void DeleteMovieFromListByVsid(string vsid)
        {
            var movieToDelete =
                MovieList.ControlList.OfType<MovieInProgressTileViewModel>()
                    .Where(x => x.MovieVsid == vsid)
                    .FirstOrDefault();
            if (movieToDelete != null)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    MovieList.ControlList.Remove(movieToDelete);
                    AddFirstEmptyMovie();
                    if (MovieList.ControlList.OfType<MovieInProgressTileViewModel>().Count() == 0)
                    {
                        SimpleIoc.Default.GetInstance<IMovieService>().ChangePollingInterval(600000L);
                    }
                });
            }
        }

        /// <summary>
        /// Matches finished tiles by hash rather than by vsid. Only the first match is removed,
        /// followed by the placeholder check.
        /// </summary>
        public void DeleteMovieFromList(string hash)
        {
            IEnumerable<MovieTileViewModel> movieToDelete =
                MovieList.ControlList.OfType<MovieTileViewModel>().Where(x => x.Movie.hash.Equals(hash));

            if (movieToDelete != null && movieToDelete.Count() > 0)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    MovieList.ControlList.Remove(movieToDelete.First());
                    AddFirstEmptyMovie();
                });
            }
        }

        #endregion

        /// <summary>
        /// In MVVM Light, base.Cleanup unregisters this instance from its messenger, so the
        /// handlers registered in ConstructorAction stop firing.
        /// </summary>
        public override void Cleanup()
        {
            _log.Debug("Cleanup for my movies model");
            base.Cleanup();
        }

        /// <summary>
        /// Used on sign-out. It keeps the current list object and empties its tiles rather than
        /// replacing the list.
        /// </summary>
        private void ClearMovieList()
        {
            IsLoading = true;
            if (MovieList != null && MovieList.ControlList != null)
            {
                MovieList.ControlList.Clear();
            }

        }
    }
}
