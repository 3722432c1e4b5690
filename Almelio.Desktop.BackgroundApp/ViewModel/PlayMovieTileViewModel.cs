/*
 * Backs the playback screen for one movie and runs its save, download, back and delete actions.
 * The constructor takes a VideoItem and resolves a playable file: when the cached file exists it
 * is copied to a temporary .mp4, and the path is kept in _TempFilePath until BackCmd deletes it.
 * Button visibility follows the movie's status, and the commands change it as work finishes. Save
 * and delete do their server calls on background tasks. Each of the constructor, BackCmd and the
 * delete path ends by calling ViewModelLocator.Main.ExecuteMyMoviesCommand.
 */
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.View;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.ReportingSystem;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Almelio.Desktop.BackgroundApp.Properties;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    class PlayMovieTileViewModel : ViewModelBase
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        private static readonly string AppCacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Almelio", "Cache", "Temp");

        /// <summary>
        /// Resolved from SimpleIoc on every access, so each call uses whatever IApiClient is
        /// registered at that moment.
        /// </summary>
        private IApiClient ApiClient
        {
            get
            {
                return SimpleIoc.Default.GetInstance<IApiClient>();
            }
        }
        private PlayMovieTileViewModel _currentVideo;
        public PlayMovieTileViewModel CurrentVideo
        {
            get
            {
                return _currentVideo;
            }
            set
            {
                _currentVideo = value;
                RaisePropertyChanged("CurrentVideo");
            }
        }

        /// <summary>
        /// The setter notifies the four display properties because each one reads _movie. The
        /// constructor assigns _movie directly, so it raises no notifications.
        /// </summary>
        private VideoItem _movie;
        public VideoItem Movie
        {
            get { return _movie; }
            set
            {
                _movie = value;
                RaisePropertyChanged("MovieName");
                RaisePropertyChanged("MovieThumb");
                RaisePropertyChanged("MovieDate");
                RaisePropertyChanged("MovieStatus");
            }
        }


        private const int NAME_MAX_LENGHT = 20;
        public string MovieName
        {
            get
            {
                return _movie.title;

            }
        }
        public string MovieDate
        {
            get
            {
                // Convert.ToDateTime parses using the current culture. Under an English culture,
                // "2020-03-05" becomes "MARCH 05 2020".
                return ParseDate(_movie.date);
            }
        }

        public string MovieStatus
        {
            get
            {
                if (Movie.status.Equals(VIDEO_STATUS.DRFT))
                    return "DRAFT";
                else
                    return null;// to hide tripple dot in template
            }
        }

        public string MovieThumb
        {
            get
            {
                // A missing landscape thumbnail gives an empty string; otherwise the value comes
                // from the local cache lookup for that address.
                if (string.IsNullOrEmpty(_movie.thumb_landscape))
                {
                    return "";
                }

                return DataFromCache.GetDataFromCache(_movie.thumb_landscape);
            }
        }

        private string movieUrl;
        public string MovieUrl
        {
            get { return movieUrl; }
            set
            {
                movieUrl = value;
                RaisePropertyChanged("MovieUrl");
            }
        }

        /// <summary>
        /// Parse date in format yyyy-mm-dd to format monthname day year
        /// </summary>
        private string ParseDate(string date)
        {
            // An unparseable date throws here and reaches whoever reads MovieDate. A null date
            // gives DateTime.MinValue, shown as "JANUARY 01 0001".
            return Convert.ToDateTime(date).ToString("MMMM dd yyyy").ToUpper();
        }

        private bool saveMovieStateLoaderVisibility;
        public bool SaveMovieStateLoaderVisibility
        {
            get { return saveMovieStateLoaderVisibility; }
            set
            {
                saveMovieStateLoaderVisibility = value;
                RaisePropertyChanged("SaveMovieStateLoaderVisibility");
            }
        }

        private bool saveButtonVisibility;
        public bool SaveButtonVisibility
        {
            get { return saveButtonVisibility; }
            set
            {
                saveButtonVisibility = value;
                RaisePropertyChanged("SaveButtonVisibility");
            }
        }

        private bool downloadButtonVisibility;
        public bool DownloadButtonVisibility
        {
            get { return downloadButtonVisibility; }
            set
            {
                downloadButtonVisibility = value;
                RaisePropertyChanged("DownloadButtonVisibility");
            }
        }

        /// <summary>
        /// Set only by GetMovie when a cached copy exists, and cleared by BackCmd after it deletes
        /// the file.
        /// </summary>
        private string _TempFilePath { get; set; }

        private UserSettings _userSettings;
        public UserSettings UserSettings
        {
            get { return _userSettings; }
            set { _userSettings = value; }
        }

        private ICommand saveMovie;

        public ICommand SaveMovie
        {
            get
            {
                if (saveMovie == null)
                    saveMovie = new RelayCommand(async () =>
                    {
                        // Save is hidden and the loader shown before the background work begins,
                        // so the tile shows progress while the album call runs.
                        SaveButtonVisibility = false;
                        SaveMovieStateLoaderVisibility = true;
                        // Download shows once the video is in the album; a failed add shows Save again.
                        var saved = false;
                        await Task.Factory.StartNew(() =>
                        {
                            // Read before AddVideoToAlbum runs, because a successful add changes
                            // the status to DONE. Reading it afterwards would always give false
                            // for a saved draft.
                            var hasPurchased = _movie.status == VIDEO_STATUS.DRFT;
                            // Blocking on Result ties up a thread-pool thread here, not the UI
                            // thread, because this lambda runs inside StartNew.
                            saved = AddVideoToAlbum(_movie.hash).Result;
                            if (saved)
                                Reporter.Instance.SaveMovieReport(_movie.vsid, hasPurchased, true, null, "PC");
                        }).ContinueWith(t =>
                        {
                            // ContinueWith runs whether the task completed or faulted. If the
                            // report throws after a successful add, saved is already true and
                            // Download still appears.
                            SaveMovieStateLoaderVisibility = false;
                            DownloadButtonVisibility = saved;
                            SaveButtonVisibility = !saved;
                        });
                    });
                return saveMovie;
            }
        }

        private ICommand downloadMovie;

        public ICommand DownloadMovie
        {
            get
            {
                if (downloadMovie == null)
                    downloadMovie = new RelayCommand(async () =>
                    {
                        try
                        {
                            // Settings are fetched on every click, so an upgrade made elsewhere
                            // takes effect without restarting the screen.
                            _userSettings = await ApiClient.GetUserSettings();

                            // No active package sends the user to the upgrade window instead of
                            // the save dialog.
                            if (_userSettings.active_package != null)
                            {
                                var dialog = new SaveFileDialog();
                                dialog.Filter = "Media files (*.mp4;)|*.mp4";
                                // The movie title becomes the suggested file name, and the filter
                                // only lists .mp4 files.
                                dialog.FileName = _movie.title;
                                if (dialog.ShowDialog() == DialogResult.OK)
                                {
                                    // Downloads from the movie's remote url, not from the cached
                                    // or temporary copy used for playback.
                                    await Utils.DownloadAsync(new Uri(_movie.url), dialog.FileName);
                                }
                            }
                            else
                            {
                                ShowUpgradeNotification(Resources.UpgradeAccountTitleToDownloadMovies);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure from the settings call, the Uri constructor or the
                            // download ends up here, and the screen returns to My Movies.
                            _log.Error("Download movie exception: ", ex);
                            ViewModelLocator.Main.ExecuteMyMoviesCommand();
                        }
                    });
                return downloadMovie;
            }
        }
       
        private ICommand backCmd;
        public ICommand BackCmd
        {
            get
            {
                if (backCmd == null)
                    backCmd = new RelayCommand(() =>
                    {
                        // File.Exists returns false for a null or empty path. A movie with no
                        // temporary copy, or a second press, therefore skips the delete and only
                        // navigates.
                        if (File.Exists(_TempFilePath))
                        {
                            File.Delete(_TempFilePath);
                            _TempFilePath = string.Empty;
                        }

                        ViewModelLocator.Main.ExecuteMyMoviesCommand();
                    });
                return backCmd;
            }
        }


        private ICommand deleteMovie;
        public ICommand DeleteMovie
        {
            get
            {
                if (deleteMovie == null)
                    deleteMovie = new RelayCommand(async () =>
                    {
                        MessageBoxResult res = MessageBoxResult.Cancel;
                        // The confirmation is modal and owned by the main window. It runs before
                        // the background task, and its answer is captured in res for the task to
                        // read.
                        res = MessageBox.Show(Application.Current.MainWindow, "Are you sure?", "Delete movie", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                        try
                        {
                            // Awaited, so the catch below gets what fails inside the task.
                            await Task.Run(() =>
                            {
                                // Only OK deletes; any other answer sends DELETE_VIDEO_CANCELED
                                // through the default Messenger and leaves everything in place.
                                if (res == MessageBoxResult.OK)
                                {
                                    // Order: server delete, then removal from the My Movies list
                                    // and the local cache, then navigation back to that list. A
                                    // failed server delete leaves the list and the cache alone.
                                    if (ApiClient.DeleteMovie(_movie.hash).Result == STATUS_VALUE.FAIL)
                                        throw new InvalidOperationException("The server did not delete the movie");
                                    // Removal from the list uses the hash, while removal from the
                                    // cache uses the url, matching the keys each store uses
                                    // elsewhere in this class.
                                    ViewModelLocator.MyMovies.DeleteMovieFromList(_movie.hash);
                                    DataFromCache.DeleteMovieFromCache(_movie.url);
                                    ViewModelLocator.Main.ExecuteMyMoviesCommand();
                                }
                                else
                                    Messenger.Default.Send(Message.DELETE_VIDEO_CANCELED);
                            });
                        }
                        catch (Exception ex)
                        {
                            // A thrown InvalidOperationException from a failed server delete is
                            // logged here as well, and the user is returned to My Movies.
                            _log.Error("Movie deletion exception: ", ex);
                            ViewModelLocator.Main.ExecuteMyMoviesCommand();
                        }
                    });
                return deleteMovie;
            }
        }

        public PlayMovieTileViewModel(VideoItem movie)
        {
            try
            {
                _movie = movie;
                // Assigned through the field, so no MovieUrl notification is raised. GetMovie may
                // already have created a temporary copy at this point.
                movieUrl = GetMovie(_movie.url);

                // Started and not awaited, so the report cannot delay construction, and its
                // exceptions never reach the catch below.
                Task.Factory.StartNew(() =>
                {
                    var hasPurchased = _movie.status == VIDEO_STATUS.DRFT;
                    Reporter.Instance.PlayMovieScreenReport(_movie.vsid, hasPurchased, true);
                });
                
                SaveMovieStateLoaderVisibility = false;
                DownloadButtonVisibility = false;

                // A DONE movie starts with Download shown and Save hidden. Every other status,
                // DRFT included, starts with Save shown and Download hidden.
                if (_movie.status == VIDEO_STATUS.DONE)//video done, no need to save
                {
                    SaveButtonVisibility = false;
                    DownloadButtonVisibility = true;
                }
                else
                    SaveButtonVisibility = true;
            }
            catch (Exception ex)
            {
                // Construction does not fail. An exception leaves whichever fields were set before
                // it, for example a null movieUrl with all buttons hidden.
                _log.Info("exception PlayMovieTile constructor" + ex.Message);
            }
            finally
            {
                ViewModelLocator.Main.ExecuteMyMoviesCommand();// we need this to update movie status (DRFT, DONE, FAIL)
            }
        }


        private string GetMovie(string url)
        {
            // For example, if the cache returns an existing file, the player gets a fresh
            // temporary .mp4 copy of it. Otherwise the cache's path is returned unchanged, and no
            // temporary file is recorded.
            string originalFile = DataFromCache.GetMovieFromCache(url);

            if (File.Exists(originalFile))
            {
                _TempFilePath = Utils.GetTempFilePathWithExtension(".mp4");
                _log.Debug("Copying to the new destination: {0}->{1}", originalFile, _TempFilePath);
                // File.Copy without overwrite throws if the temporary path already exists, and
                // that exception propagates to the constructor's catch.
                File.Copy(originalFile, _TempFilePath); 
                return _TempFilePath;
            }

            return originalFile;
        }


        private void ShowUpgradeNotification(string title)
        {
            // The upgrade window opens modally, so the download command stays suspended until the
            // user closes it.
            var dialog = new UpgradeAccountWindow();
            var notificationMsg = new NotificationViewModel(title, "",
                                                    "DOWNLOAD MOVIE",
                                                    "download movie", null);
            dialog.DataContext = notificationMsg;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Finds the album titled exactly "PC" (case-sensitive). If none exists it creates it once
        /// and lists the albums again. It then adds the video. On success the local status becomes
        /// DONE, the item is broadcast with the MovieDone token and true is returned. Every
        /// exception is logged at Info level and swallowed, and gives false.
        /// </summary>
        private async Task<bool> AddVideoToAlbum(string videoHash)
        {
            try
            {
                //first lets look if album already exists
                var allAlbums = await ApiClient.GetVideoAlbums();
                // The `as` cast gives null when the service returns anything other than a
                // List<Album>. The following Where then throws, and the method returns false.
                List<Album> albumsList = allAlbums as List<Album>;
                // The title match is exact and case-sensitive, so an album named "pc" is not found
                // and a "PC" album gets created.
                Album pcAlbum = albumsList.Where(a => a.title.Equals("PC")).FirstOrDefault(); //WARNING, hard-coded on server side either

                if (pcAlbum == null)//ok, lets create
                {
                    // The creation result is not checked. The second listing decides whether an
                    // album was actually made.
                    await ApiClient.CreateVideoAlbumForPC();

                    //after albums was created get new albums list
                    allAlbums = await ApiClient.GetVideoAlbums();
                    albumsList = allAlbums as List<Album>;
                    // If the album is still missing after creation, pcAlbum stays null. Reading
                    // its hash then throws, and the catch below returns false.
                    pcAlbum = albumsList.Where(a => a.title.Equals("PC")).FirstOrDefault(); //WARNING, hard-coded on server side either
                }
               
                // anyway, we have pcAlbum here, so add video to Album and change status from draft to done
                if (ApiClient.AddMovieToAlbum(pcAlbum.hash, videoHash) == STATUS_VALUE.SUCCESS)
                {
                    //we have to change movie local status to show status flag on, if movie is draft
                    Movie.status = VIDEO_STATUS.DONE;

                    //send updated video tile to ViewModelMyMovies to change status flag
                    Messenger.Default.Send(Movie, NotificationType.MovieDone);
                    return true;
                }
                    
            }
            catch(Exception ex)
            {
                // The exception message is logged without its stack trace, and the caller only
                // sees false.
                _log.Info("AddVideoToAlbum exception {0}", ex.Message);
            }
            return false;
        }
    }
}
