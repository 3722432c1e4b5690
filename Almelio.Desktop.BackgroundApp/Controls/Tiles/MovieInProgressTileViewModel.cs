/*
 * Wraps a VideoItem for a tile showing a movie that is still being processed. It exposes the
 * item's id, title, thumbnail and formatted date for binding. The getters read the wrapped item
 * directly, so replacing Movie notifies the view to re-read the derived values.
 */
using GalaSoft.MvvmLight;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    class MovieInProgressTileViewModel : ViewModelBase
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
                // Raising the derived property names as well makes bindings to the title,
                // thumbnail and date refresh when the movie is replaced.
                _movie = value;
                RaisePropertyChanged("Movie");
                RaisePropertyChanged("MovieName");
                RaisePropertyChanged("MovieThumb");
                RaisePropertyChanged("MovieDate");
            }
        }

        public string MovieVsid
        {
            get { return _movie.vsid; }
        }

        public string MovieName
        {
            get { return _movie.title; }
        }

        public string MovieThumb
        {
            get
            {
                return _movie.thumb;
            }
        }

        public string MovieDate
        {
            get
            {
                return ParseDate(_movie.date);
            }
        }

        public MovieInProgressTileViewModel(VideoItem movie)
        {
            _movie = movie;
        }

        /// <summary>
        /// Parses the string with Convert.ToDateTime and formats it as abbreviated month, day
        /// without a leading zero and four-digit year, upper-cased. A string that cannot be parsed
        /// throws FormatException.
        /// </summary>
        private string ParseDate(string date)
        {
            return System.Convert.ToDateTime(date).ToString("MMM d yyyy").ToUpper();
        }
        
    }
}
