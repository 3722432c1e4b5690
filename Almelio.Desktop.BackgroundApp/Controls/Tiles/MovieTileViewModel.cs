/*
 * Wraps a VideoItem for a tile showing a finished or draft movie. Thumbnail and movie URL are
 * resolved through DataFromCache each time they are read. MovieStatus shows "DRAFT" for draft
 * items. OpenMovie switches the main window to a PlayMovieTileViewModel for this movie. The
 * constructor sets CurrentTileVM to the instance itself.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    public class MovieTileViewModel : ViewModelBase
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        private VideoItem _movie;
        public VideoItem Movie
        {
            get
            {
                return _movie;
            }
            set
            {
                // Every derived display property is raised after the movie is replaced, so
                // bindings re-read the title, URL, thumbnail, date and status.
                _movie = value;
                RaisePropertyChanged("Movie");
                RaisePropertyChanged("MovieName");
                RaisePropertyChanged("FullMovieName");
                RaisePropertyChanged("MovieUrl");
                RaisePropertyChanged("MovieThumb");
                RaisePropertyChanged("MovieDate");
                RaisePropertyChanged("MovieStatus");
            }
        }

        private MovieTileViewModel _currentTileVM;

        public MovieTileViewModel CurrentTileVM
        {
            get { return _currentTileVM; }
            set
            {
                _currentTileVM = value;
                RaisePropertyChanged("CurrentTileVM");
            }
        }

        public string MovieName
        {
            get
            {
                return _movie.title;
            }
        }
        public string FullMovieName
        {
            get
            {
                return _movie.title;
            }
        }
        public string MovieThumb
        {
            get
            {
                // Uses the landscape thumbnail, passed through GetDataFromCache on each read; the
                // view binds to whatever string the cache returns.
                return DataFromCache.GetDataFromCache(_movie.thumb_landscape);
            }
        }

        public string MovieDate
        {
            get
            {
                return ParseDate(_movie.date);
            }
        }

        public string MovieDuration
        {
            get
            {
                return "00:34";
            }
        }

        public string MovieStatus
        {
            get
            {
                // Only status DRFT produces a label; every other status yields an empty string.
                if (Movie.status == VIDEO_STATUS.DRFT)
                {
                    return "DRAFT";
                }
                return "";
            }
        }
        public RelayCommand OpenMovie { get; set; }

        public MovieTileViewModel(VideoItem movie)
        {
            _movie = movie;

            CurrentTileVM = this;
            // The lambda reads _movie when the command runs, so a movie set through the Movie
            // property after construction is the one played. It hides the action menu, sets
            // ViewSelectedIndex to -1 and swaps the current page. Then it closes any
            // MovieNotificationViewModel notification keyed by this movie's vsid.
            OpenMovie = new RelayCommand(() =>
            {
                var playMovieVM = new PlayMovieTileViewModel(_movie);

                ViewModelLocator.Main.IsActionMenuVisible = false;
                ViewModelLocator.Main.ViewSelectedIndex = -1;

                ViewModelLocator.Main.CurrentPageVM = playMovieVM;
                NotificationService.CloseNotification<MovieNotificationViewModel>(_movie.vsid);
            });
        }

        public string MovieUrl
        {
            get
            {
                // The movie URL is passed through the cache on each read, like the thumbnail.
                return DataFromCache.GetMovieFromCache(_movie.url);
            }
        }

        /// <summary>
        /// Uses the same formatting as the in-progress tile: abbreviated month, day and year,
        /// upper-cased. A string that cannot be parsed throws FormatException.
        /// </summary>
        private string ParseDate(string date)
        {
            return System.Convert.ToDateTime(date).ToString("MMM d yyyy").ToUpper();
        }
      
    }
}
