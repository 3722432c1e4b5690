/*
 * Backs the summary page of the movie-creation flow, which shows the photos, clips, theme and
 * track gathered in a SessionContent before a movie is made. The constructor stores that session
 * on the UI thread and restores theme data from the navigation journal when no theme is set. It
 * also turns the media into small thumbnails, then picks four preview images and one photo path at
 * random. The navigation commands push the Summary page to CustomNavigation and swap
 * ViewModelLocator.Main.CurrentPageVM. CreateMovie runs on a worker thread: it checks the name and
 * connectivity, creates a MediaSession through SessionPipeline, opens My Movies, announces the
 * movie as in process, starts the session and reports it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;

using NLog;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;

using Almelio.Desktop.BackgroundApp.Caching;

using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;

using Almelio.Desktop.Media.Database;
using Almelio.Desktop.ReportingSystem;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using NotificationMessage = GalaSoft.MvvmLight.Messaging.NotificationMessage;
using System.Drawing.Imaging;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    /// <summary>
    /// _creationRunning is written from worker threads and read by the CreateMovie CanExecute
    /// delegate, so it is the single switch that enables or disables movie creation.
    /// </summary>
    public class SummaryViewModel : ViewModelBase
    {
        #region Private data members

        /// <summary>
        /// EventName shortens SessionContent.Name to this many characters plus an ellipsis.
        /// </summary>
        private const int MAX_NAME_LENGTH = 15;
        /// <summary>
        /// Passed to Helpers.Imaging.CropImage as the size of each gallery thumbnail built in
        /// GetImage.
        /// </summary>
        private const int SIZE = 75;//comon values
        private SessionContent sessionContent;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        private EventModel _eventModel;
        private string summaryName;
        private string trackThumb;
        /// <summary>
        /// Set in the constructor to the SrcPath of a randomly chosen photo; it stays empty when
        /// the session has no photos, because clips are not considered here.
        /// </summary>
        public string imageForMovies = "";
        private int _trackDuration;
        /// <summary>
        /// Turns on after the first empty-name warning, so a second CreateMovie attempt with an
        /// empty name goes ahead and keeps the name already in SessionContent.
        /// </summary>
        private bool isTypedName = false;
        /// <summary>
        /// CreateMovie's CanExecute returns its negation. It is set at the start of creation and
        /// cleared on validation or connection failure, on an exception, and in OnSessionFinished.
        /// </summary>
        private bool _creationRunning;
        #endregion

        #region properties

        /// <summary>
        /// The backing field is assigned inside the constructor's dispatched block. When the view
        /// model is built off the UI thread, this stays null until the dispatcher runs that block.
        /// </summary>
        public SessionContent SessionContent
        {
            get { return sessionContent; }
            set
            {
                sessionContent = value;
            }
        }

        /// <summary>
        /// The setter also writes SessionContent.Name, so it needs SessionContent to be assigned
        /// first.
        /// </summary>
        public string SummaryName
        {
            get { return summaryName; }
            set { summaryName = value; SessionContent.Name = value; RaisePropertyChanged("SummaryName"); }
        }

        public int ThemeId
        {
            get
            {
                return sessionContent.ThemeID;
            }
        }

        /// <summary>
        /// Falls back to a fixed default title when the session has no theme name.
        /// </summary>
        public string ThemeName
        {
            get
            {
                return SessionContent.ThemeName ?? "Almelio Theme";
            }
        }
        /// <summary>
        /// Resolved through DataFromCache on every read rather than stored.
        /// </summary>
        public string ThemeThumb
        {
            get
            {
                return DataFromCache.GetDataFromCache(SessionContent.ThemeThumbnail);
            }
        }
        public string TrackThumb
        {
            get 
            {
                return DataFromCache.GetDataFromCache(SessionContent.TrackThumbnail);
            }
            set { trackThumb = value; }
        }
        public string TrackName
        {
            get
            {
                return SessionContent.TrackName ?? "Almelio Music";
            }
        }
        public string TrackAuthor
        {
            get
            {
                return SessionContent.TrackAuthor ?? "";
            }
        }
        /// <summary>
        /// A 20-character name such as "Birthday at the lake" comes back as "Birthday at the...",
        /// and names of 15 characters or fewer are returned unchanged.
        /// </summary>
        public string EventName
        {
            get
            {
                if (SessionContent.Name.Length > MAX_NAME_LENGTH)
                {
                    return SessionContent.Name.Substring(0, MAX_NAME_LENGTH) + "...";
                }
                else
                    return SessionContent.Name;
            }
        }

        public string FullEventName
        {
            get
            {
                return SessionContent.Name;
            }
        }

        public int TrackDuration
        {
            get { return _trackDuration; }
            set
            {
                _trackDuration = value;
                RaisePropertyChanged("TrackDuration");
            }
        }

        /// <summary>
        /// Plain properties with no change notification, filled once in the constructor from the
        /// random thumbnail picks.
        /// </summary>
        public BitmapImage EventImageFirst { get; set; }
        public BitmapImage EventImageSecond { get; set; }
        public BitmapImage EventImageThird { get; set; }
        public BitmapImage EventImageForth { get; set; }


        public int AudioTrackId
        {
            get
            {
                return sessionContent.AudioTrackID;
            }
        }

        /// <summary>
        /// Takes a bool telling whether the request came from a shortcut; see BackToTracksMethod.
        /// </summary>
        public ICommand BackToTracks { get; set; }
        public ICommand CreateMovie { get; set; }
        public ICommand GoToThemes { get; set; }
        public ICommand GoToFootage { get; set; }

        /// <summary>
        /// Null and Manual flows are both reported as semi-automatic in SendMovieReport; only Auto
        /// is reported as OnlyAuto.
        /// </summary>
        public CreateFlow? CreateFlow { get; set; }

        #endregion



        public SummaryViewModel(SessionContent sessionContent, CreateFlow? createFlow = null)
        {
            CreateFlow = createFlow;
            _eventModel = SimpleIoc.Default.GetInstance<EventModel>();
            
            // MvvmLight runs this block at once when already on the UI thread and otherwise queues
            // it on the dispatcher. The BitmapImage objects and the navigation changes are
            // therefore made on the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    //set data
                    this.sessionContent = sessionContent;
                    //navigation
                    CustomNavigation.Instance.RemoveLastPage();

                    // A ThemeID of 0 means no theme is set, so the data is copied from the last
                    // entry of the theme journal.
                    if (sessionContent.ThemeID == 0)
                        UpdateSessionContentThemeData();

                    Random r = new Random();
                    List<IMediaObjectBase> media = new List<IMediaObjectBase>();
                    media.AddRange(SessionContent.photoSrcPath);
                    media.AddRange(SessionContent.videoSrcPath);
                    List<BitmapImage> thumbnails = GetImage(media);

                    // Picks are independent and may repeat the same thumbnail. GetImage leaves out
                    // files whose thumbnail failed, and with none left the images stay unset.
                    if (thumbnails.Count > 0)
                    {
                        EventImageFirst = thumbnails[r.Next(0, thumbnails.Count)];
                        EventImageSecond = thumbnails[r.Next(0, thumbnails.Count)];
                        EventImageThird = thumbnails[r.Next(0, thumbnails.Count)];
                        EventImageForth = thumbnails[r.Next(0, thumbnails.Count)];
                    }

                    // Only photos are candidates here, unlike the thumbnails, which mix photos and
                    // clips.
                    if (SessionContent.photoSrcPath.Count > 0)
                        imageForMovies = SessionContent.photoSrcPath[r.Next(0, SessionContent.photoSrcPath.Count)].SrcPath;
                });

            //actiom of back button
            BackToTracks = new RelayCommand<bool>((p) =>
            {
                //func to back to tracks
                BackToTracksMethod(p);
            });
            // ClearErrorMessage runs first so that a name warning does not follow the user to
            // another page, while a server error stays.
            GoToThemes = new RelayCommand(
                () =>
                {
                    ClearErrorMessage();
                    CustomNavigation.Instance.UpdateNavList(PageName.Summary);
                    ViewModelLocator.Main.CurrentPageVM = new MoviesThemesViewModel(this.sessionContent);
                }             
                 );

            GoToFootage = new RelayCommand(
                () =>
                {
                    ClearErrorMessage();
                
                    CustomNavigation.Instance.UpdateNavList(PageName.Summary);

                    var selectFootageVM = new SelectFootageViewModel(this.sessionContent);
                    selectFootageVM.IsDoneEnabled = true;
                    ViewModelLocator.Main.CurrentPageVM = selectFootageVM;
                }
                 );

            // StartNew with an async lambda hands back a task that completes at the lambda's first
            // await, and the command does not wait on it; the UI thread returns at once.
            CreateMovie = new RelayCommand(
                () =>
                {
                    Task.Factory.StartNew(async () =>// couse we need it to run as new thread
                    {
                        // Only the flag set is inside the lock. Re-entry is otherwise prevented by
                        // CanExecute turning false once the requery below runs.
                        lock (this)
                        {
                            _creationRunning = true;
                            // Makes WPF query the CanExecute delegate again, which now returns
                            // false because _creationRunning is set, so the button is disabled
                            // while creation runs. The requery is raised on the UI thread, whose
                            // dispatcher runs it.
                            DispatcherHelper.CheckBeginInvokeOnUI(CommandManager.InvalidateRequerySuggested);
                        }

                        try
                        {
                            // On the first attempt with a blank name the user only gets
                            // Summary_Alert and the flag is cleared. A later attempt passes even
                            // if the name is still blank.
                            if (string.IsNullOrWhiteSpace(SummaryName) && !isTypedName)
                            {
                                ViewModelLocator.Main.ErrorMessage = Resources.Summary_Alert;
                                _creationRunning = false;
                                isTypedName = true;
                                return;
                            }
                            else
                                if (!string.IsNullOrWhiteSpace(SummaryName))
                                    SessionContent.Name = SummaryName;

                            ClearErrorMessage();

                            // Without a connection no session is created and the server error
                            // message is shown.
                            if (NetworkStatusServiceUpdated.Instance.NLM.IsConnectedToInternet)
                            {
                                await Task.Factory.StartNew(SendSummaryTitleReport);

                                SessionContent.IsAuthomatic = false; //set is_authomatic to false on file upload

                                #region Combining all medias

                                List<IMediaObjectBase> media = new List<IMediaObjectBase>();
                                media.AddRange(SessionContent.photoSrcPath);
                                media.AddRange(SessionContent.videoSrcPath);

                                #endregion

                                // A VsId of 0 from CreateSession is treated as failure; any other
                                // value identifies the new session in the message and the reports
                                // below.
                                MediaSession session = SessionPipeline.CreateSession(SessionContent);
                                
                                if (session.VsId == 0)
                                {
                                    _log.Error("Failed to create semi authomatic session");
                                    ViewModelLocator.Main.ErrorMessage = Resources.Unable_Almelio_Server;
                                    ViewModelLocator.MyMovies.IsMovieError = true;
                                    ViewModelLocator.MyMovies.DeleteErrorMovie();
                                }
                                else
                                {
                                    // Success clears the navigation history and switches to My
                                    // Movies before the session starts, so the user waits there
                                    // rather than on this page.
                                    CustomNavigation.Instance.ClearNavList();
                                    SessionContent.unselectedSrcPath = null;
                                    ViewModelLocator.MyMovies.IsFromSummary = true;
                                    ViewModelLocator.Main.ExecuteMyMoviesCommand();

                                    // Blocks this worker thread, not the UI thread, between
                                    // opening My Movies and sending the in-process notification.
                                    System.Threading.Thread.Sleep(600);

                                    // Announces the movie with status PRCS under its VsId, so
                                    // listeners for MovieInProcess can show it before processing
                                    // ends.
                                    Messenger.Default.Send(new VideoItem() { status = VIDEO_STATUS.PRCS, vsid = session.VsId.ToString(), title = SessionContent.Name, date = DateTime.Now.ToString() },
                                        NotificationType.MovieInProcess);
                                    // OnSessionFinished runs once the session task ends in any
                                    // state (completed, faulted or cancelled) and re-enables
                                    // creation.
                                    await SessionPipeline.StartSession(session)
                                    
                                                        .ContinueWith(OnSessionFinished);

                                    // Reached only after the session task and its continuation
                                    // finish.
                                    SendMovieReport(session.VsId);
                                }
                            }
                            else
                            {
                                ViewModelLocator.Main.ErrorMessage = Resources.Unable_Almelio_Server;
                                _creationRunning = false;
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception on the worker thread ends up here: the server error is
                            // shown and creation is enabled again.
                            _log.Error("Manual creation flow exception[SummaryView]: {0}", e.Message);
                            ViewModelLocator.Main.ErrorMessage = Resources.Unable_Almelio_Server;
                            _creationRunning = false;
                        }
                    }
                     );
                }
                , () => { return !_creationRunning; }
                );
        }

        /// <summary>
        /// Clears any non-empty error message except Unable_Almelio_Server. For example,
        /// Summary_Alert is cleared on navigation, but a server error remains until replaced.
        /// </summary>
        private void ClearErrorMessage()
        {
            if (ViewModelLocator.Main.ErrorMessage != Resources.Unable_Almelio_Server && !String.IsNullOrEmpty(ViewModelLocator.Main.ErrorMessage))
            {
                ViewModelLocator.Main.ErrorMessage = null;
            }
        }

        private void SendMovieReport(long vsid)
        {
            System.Threading.Tasks.Task.Factory.StartNew(
                () =>
                {
                    var type = AutoType.Semi;
                    // Comparing a nullable to Auto is already false for null, so OnlyAuto is
                    // chosen only for an Auto flow.
                    if (CreateFlow == Almelio.Desktop.ReportingSystem.CreateFlow.Auto && CreateFlow != null)
                        type = AutoType.OnlyAuto;
                    Reporter.Instance.CreateMovieReport(CreateFlow, type, vsid.ToString(), sessionContent.videoSrcPath.Count, sessionContent.photoSrcPath.Count,
                                                            sessionContent.photoSrcPath.Count + sessionContent.videoSrcPath.Count,
                                                            (int)sessionContent.Duration, sessionContent.ThemeName, sessionContent.TrackName);

                    // The engagement flags and counts are fixed values, the same for every movie
                    // reported from this page.
                    Reporter.Instance.CreateMovieEngageReport(true, false, true, false);
                    Reporter.Instance.AddMovieEngageReport(1, 0, 1, 0);
                }
                );
        }

        /// <summary>
        /// From a shortcut, the Summary page is pushed and a fresh theme-filtered track list opens.
        /// Otherwise the previous track choice is restored from the journal and navigation goes
        /// back one step.
        /// </summary>
        private void BackToTracksMethod(bool isFromShortcut)
        {
            ClearErrorMessage();

            if (isFromShortcut)
            {
                CustomNavigation.Instance.UpdateNavList(PageName.Summary);
                ViewModelLocator.Main.CurrentPageVM = new TracksViewModel(TrackFilter.theme, sessionContent);
            }
            else
            {
                UpdateSessionContentTrackData();

                ViewModelLocator.Main.CurrentPageVM = CustomNavigation.Instance.RedirectToBack(sessionContent);
            }
        }

        //update selected track data
        private void UpdateSessionContentTrackData()
        {
            // With more than one journal entry the last is removed and the fields are copied from
            // the entry that is then last; a single entry is read without removal. An empty
            // journal makes Last() throw.
            if (CustomNavigation.Instance.TracksJournal.Count() > 1)
                CustomNavigation.Instance.RemoveLastTrack();
            sessionContent.AudioTrackID = CustomNavigation.Instance.TracksJournal.Last().TrackId;
            sessionContent.TrackAuthor = CustomNavigation.Instance.TracksJournal.Last().TrackAuthor;
            sessionContent.TrackName = CustomNavigation.Instance.TracksJournal.Last().TrackName;
            sessionContent.TrackThumbnail = CustomNavigation.Instance.TracksJournal.Last().TrackThumbnail;
            sessionContent.AudioTrackSource = CustomNavigation.Instance.TracksJournal.Last().TrackAudioSource;
        }

        //Update Session Content Theme
        private void UpdateSessionContentThemeData()
        {
            // Same rule as for tracks: with more than one entry the last is removed first, a
            // single entry is kept, and an empty journal makes Last() throw.
            if (CustomNavigation.Instance.ThemesJournal.Count() > 1)
                CustomNavigation.Instance.RemoveLastTheme();
            sessionContent.ThemeID = CustomNavigation.Instance.ThemesJournal.Last().ThemeId;
            sessionContent.ThemeName = CustomNavigation.Instance.ThemesJournal.Last().ThemeName;
            sessionContent.ThemeThumbnail = CustomNavigation.Instance.ThemesJournal.Last().ThemeThumbnail;
        }
        /// <summary>
        /// Builds one cropped thumbnail per media item in input order. Items whose file cannot be
        /// read or cropped are logged and left out, so the list can be shorter than the input or
        /// empty.
        /// </summary>
        private List<BitmapImage> GetImage(IList<IMediaObjectBase> paths)
        {
            List<Bitmap> bitmaps = new List<Bitmap>();
            List<BitmapImage> bitmapsimages = new List<BitmapImage>();
            foreach (var path in paths)
            {
                try
                {
                    // A photo is read as it is; a clip through the thumbnail cache (a frame from ffmpeg).
                    string thumbPath = path.SrcPath;
                    if (path is IVideoObject)
                    {
                        ThumbnailCache.CacheItem(path);
                        thumbPath = ThumbnailCache.GetThumbPath(path);
                    }
                    // The using releases the file that Image.FromFile keeps open; the cropped
                    // Bitmap is independent of it.
                    using (var image = System.Drawing.Image.FromFile(thumbPath))
                    {
                        bitmaps.Add(Helpers.Imaging.CropImage(new Bitmap(image), SIZE));
                    }
                }
                catch (Exception exc) { _log.Error("Gallery element(photo) creation failed:", exc); }
            }
            // Each GDI+ bitmap is written as BMP into memory and loaded into a WPF BitmapImage,
            // then disposed.
            foreach (var item in bitmaps)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    item.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    BitmapImage result = new BitmapImage();
                    result.BeginInit();
                    result.StreamSource = ms;
                    // OnLoad makes EndInit read the whole stream, so the image stays usable after
                    // the MemoryStream is disposed at the end of the using.
                    result.CacheOption = BitmapCacheOption.OnLoad;
                    result.EndInit();
                    bitmapsimages.Add(result);
                    if (item != null)
                        item.Dispose();
                }
            }
            bitmaps = null;
            return bitmapsimages;
        }

        /// <summary>
        /// Cuts the largest centred square out of the image: 800×600 gives size 600 at x = 100,
        /// 600×800 gives size 600 at y = 100, and a square image is kept whole. On failure the
        /// error is logged and the BitmapImage is returned without having been initialised.
        /// </summary>
        private BitmapImage GetThemeImage(string pathToImage)
        {
            Bitmap image = null;
            BitmapImage result = new BitmapImage();
            MemoryStream ms = null;
            try
            {
                image = new Bitmap(pathToImage);

                bool isHorizontal = true;
                int size = 0;
                // A taller-than-wide image keeps its full width and is trimmed top and bottom;
                // otherwise the height is kept and the sides are trimmed.
                if (image.Height > image.Width)
                {
                    size = image.Width;
                }
                else
                {
                    size = image.Height;
                    isHorizontal = false;
                }
                Rectangle rect;
                if (isHorizontal)
                    rect = new Rectangle(new System.Drawing.Point(0, (image.Height - image.Width) / 2), new System.Drawing.Size(size, size));
                else
                    rect = new System.Drawing.Rectangle(new System.Drawing.Point((image.Width - image.Height) / 2, 0), new System.Drawing.Size(size, size));
                // Clone replaces image with the square crop, which is what gets encoded below.
                image = image.Clone(rect, image.PixelFormat);

                using (ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                    result.BeginInit();
                    result.StreamSource = ms;
                    result.CacheOption = BitmapCacheOption.OnLoad;
                    result.EndInit();

                    image.Dispose();
                }
            }
            catch (Exception exc)
            {
                _log.Error("failed getting bitmap in themetileviewmodel method GetImage:", exc);
            }
            finally
            {
                if (ms != null)
                    ms.Dispose();

                if (image != null)
                    image.Dispose();
            }

            return result;
        }

        private void SendSummaryTitleReport()
        {
            Reporter.Instance.SummaryTitleEnteredReport(CreateFlow);
        }

        /// <summary>
        /// Runs as the continuation of StartSession whatever the task's outcome, so a faulted
        /// session also re-enables CreateMovie.
        /// </summary>
        private void OnSessionFinished(Task task)
        {
            _creationRunning = false;
        }
    }
}
