/*
 * Shows a notification balloon for one video. Its view model exposes the video's title, thumbnail,
 * formatted date, status and URL for binding, plus two commands that are built lazily. Play
 * switches the main window's page to a player view model for this video, opens the main window,
 * broadcasts a close-notification message and reports the play. Close only broadcasts that
 * message. The control's own click handlers report a close, using the video id of the view model
 * found in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.ReportingSystem;
using NLog;
using System.Threading.Tasks;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    public partial class MovieBalloon : UserControl
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public MovieBalloon()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseToast();
        }

        /// <summary>
        /// Reports the same Close operation as the close button and does nothing else.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            CloseToast();
        }

        private void CloseToast()
        {
            MovieNotificationViewModel vm = DataContext as MovieNotificationViewModel;
            // The report carries null as its second argument and the vsid of the video held by the
            // view model in DataContext.
            Reporter.Instance.MovieNotificationReport(MovieNotificationOperation.Close, null,vm.Movie.vsid);
        }
    }



    public class MovieNotificationViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region members definition

        private const int MAX_NAME_LENGHT = 20;

        private VideoItem _movie;              //movie object

        public VideoItem Movie
        {
            get { return _movie; }
            set { _movie = value; }
        }

        #region movie data accessors

        public string MovieName
        {
            get { return _movie.title; }
        }

        public string FullMovieName
        {
            get { return _movie.title; }
        }

        public string MovieThumb
        {
            get { return _movie.thumb; }
        }

        public string MovieDate
        {
            get { return ParseDate(_movie.date); }
        }

        public string MovieDuration
        {
            get { return "00:34"; }
        }

        public VIDEO_STATUS MovieStatus
        {
            get { return _movie.status; }
        }

        public string Video
        {
            get { return _movie.url; }
        }

        #endregion


        /// <summary>
        /// The constructor sets this to the instance itself, so bindings get a property that points
        /// back at this view model.
        /// </summary>
        private MovieNotificationViewModel _currentTileVM;

        public MovieNotificationViewModel CurrentTileVM
        {
            get { return _currentTileVM; }
            set { _currentTileVM = value; }
        }


        public int BottomMargin { get; set; }
        #endregion

        #region commands

        private ICommand _playMovie;

        public ICommand PlayMovie
        {
            get
            {
                // Built on first access and then cached, so every read of PlayMovie returns the
                // same command object.
                if (_playMovie == null)
                {
                    _playMovie = new RelayCommand(() =>
                    {
                        // The main page is switched to a player for this video first, then the
                        // window is opened, then the close message goes to the messenger's
                        // recipients.
                        ViewModelLocator.Main.CurrentPageVM = new PlayMovieTileViewModel(_movie);
                        Utils.OpenMainWindow();
                        Messenger.Default.Send(new NotificationMessage(this, Message.CLOSE_NOTIFICATION.Notification));
                        // Reporting runs on a thread-pool task that is not awaited, so the command
                        // returns without waiting for it, and any exception stays inside that
                        // task.
                        Task.Run(() => Reporter.Instance.MovieNotificationReport(MovieNotificationOperation.Play, null, _movie.vsid));
                        ViewModelLocator.Main.IsActionMenuVisible = false;
                    });
                }
                return _playMovie;
            }
        }

        private ICommand _close;

        public ICommand Close
        {
            get
            {
                if (_close == null)
                {
                    // Closing only broadcasts the message and sends no report, unlike the
                    // code-behind click handlers.
                    _close = new RelayCommand(() =>
                        Messenger.Default.Send(new NotificationMessage(this, Message.CLOSE_NOTIFICATION.Notification)));
                }
                return _close;
            }
        }

        #endregion

        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public MovieNotificationViewModel(VideoItem movie)
        {
            _movie = movie;
            CurrentTileVM = this;
        }

        /// <summary>
        /// Convert.ToDateTime parses with the current culture and throws FormatException on text it
        /// cannot read. The output has the full month name, a two-digit day and a four-digit year,
        /// so day 7 prints as 07.
        /// </summary>
        private string ParseDate(string date)
        {
            return Convert.ToDateTime(date).ToString("MMMM dd, yyyy");
        }
    }
}
