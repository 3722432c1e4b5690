/*
 * Backs the footage-selection step of making a movie: it shows media tiles in a
 * ResizableListViewModel, keeps a live count of the selected ones, and on the themes command sorts
 * the tiles into the session's photo, video and unselected lists. It then checks those lists
 * against the user's plan limits and either moves on or shows an upgrade or add-footage dialog.
 * There are three constructors: a new event, a return with existing SessionContent, and an
 * existing Event. Each one sets the event name and FootageList before it calls ConstructorAction,
 * which wires the view, the handlers and the commands. CustomNavigation holds the history: moving
 * forward pushes a snapshot of the selection, and BackCmd pops it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.View;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.Media.Database;
using NLog;
using Almelio.Desktop.ReportingSystem;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    class SelectFootageViewModel : ViewModelBase
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private const int CONVERT_TO_SECONDS_VALUE = 10000000;
        /// <summary>
        /// Cap on the characters EventName shows before it appends "...".
        /// </summary>
        private const int MAX_NAME_LENGHT = 25;
        /// <summary>
        /// Set only by the SessionContent constructor, as a clone taken before UpdateSessionContent
        /// rewrites the shared lists; BackCmd falls back to it.
        /// </summary>
        private SessionContent oldSessionContent;
        private int photoDuration;

        public RelayCommand BackCmd { get; set; }
        public RelayCommand ViewAllCmd { get; set; }
        //view selected
        public RelayCommand ViewSelectedCmd { get; set; }
        // to themes
        public RelayCommand ToThemes { get; set; }
        // add more button
        public RelayCommand AddItem { get; set; }

        #region Footage list
        /// <summary>
        /// Set once in each constructor; ConstructorAction subscribes to its ControlList, so a
        /// later replacement would not be wired up.
        /// </summary>
        private ResizableListViewModel _footageList;
        public ResizableListViewModel FootageList
        {
            get
            {
                return _footageList;
            }
            set
            {
                // Skips the notifications when the same instance is assigned again.
                if (_footageList == value)
                {
                    return;
                }

                _footageList = value;
                RaisePropertyChanged("FootageList");
                // The selection count is derived from the list, so it is refreshed with it.
                RaisePropertyChanged("ItemsSelected");
            }
        }

        #endregion

        #region Next IsEnabled
        public bool IsNextEnabled
        {
            get
            {
                return isNextEnabled;
            }
            set
            {
                isNextEnabled = value;
                RaisePropertyChanged("IsNextEnabled");
            }
        }
        #endregion

        #region Done IsEnabled
        /// <summary>
        /// Done mode makes ToThemesCommand go straight to the summary page rather than to themes.
        /// </summary>
        public bool IsDoneEnabled
        {
            get
            {
                return _isDoneEnabled;
            }
            set
            {
                _isDoneEnabled = value;
                // Turning Done on forces Next off, and turning it off leaves Next unchanged;
                // ControlList_CollectionChanged also refuses to re-enable Next while Done is on.
                if (_isDoneEnabled)
                {
                    IsNextEnabled = false;
                }
                RaisePropertyChanged("IsDoneEnabled");
            }
        }
        #endregion
        /// <summary>
        /// Has a value only in the Event constructor, and when present it overrides _eventName in
        /// EventName and FullEventName.
        /// </summary>
        private Event? _attachedEvent;
        private string _eventName;
        private string _eventDate;
        /// <summary>
        /// Passed to reporting and to MoviesThemesViewModel; the default and SessionContent
        /// constructors leave it as NewEvent.
        /// </summary>
        public CreateFlow createFlow;
        /// <summary>
        /// These counts stay zero unless the Event constructor ran, so SendFootageDone then counts
        /// every selected item as added.
        /// </summary>
        private int numSourceVideos;
        private int numSourcePhotos;

        /// <summary>
        /// Write-only; a new value re-notifies the three name and date properties that read it.
        /// </summary>
        private Event? AttachedEvent
        {

            set
            {
                _attachedEvent = value;
                RaisePropertyChanged("EventName");
                RaisePropertyChanged("EventDate");
                RaisePropertyChanged("FullEventName");
            }
        }
        /// <summary>
        /// The object this screen fills and passes on; the SessionContent constructor replaces it
        /// with the caller's instance, so edits here reach that caller.
        /// </summary>
        public SessionContent sessionContent = new SessionContent();

        /// <summary>
        /// One-shot flag: the first read of ItemsSelected after the Event constructor records how
        /// many photos and videos the event already had selected.
        /// </summary>
        private bool isFromEvent = false;
        /// <summary>
        /// Leaves out the first element of ControlList, and every later element must be a
        /// FootageTileViewModel or Cast throws. For example, with a header item plus five tiles of
        /// which three are selected, it returns 3.
        /// </summary>
        public int ItemsSelected
        {
            get
            {
                if (isFromEvent)
                {
                    numSourcePhotos = FootageList.ControlList.Skip(1).
                    Cast<FootageTileViewModel>().
                    Where(x => x.IsSelected && x.IsVideo == false).Count();

                    numSourceVideos = FootageList.ControlList.Skip(1).
                    Cast<FootageTileViewModel>().
                    Where(x => x.IsSelected && x.IsVideo).Count();
                    // Cleared so that later reads, made after the user has changed the selection,
                    // do not overwrite the starting counts.
                    isFromEvent = false;
                }
                return FootageList.ControlList.Skip(1).
                Cast<FootageTileViewModel>().
                Where(x => x.IsSelected).
                Count();
            }
        }

        public string EventName
        {
            get
            {
                
                // Requires a non-null name, because Length is read without a check. For example, a
                // 30-character name shows as its first 25 characters plus "...", 28 characters in
                // all.
                string eventFullName = _attachedEvent.HasValue ? _attachedEvent.Value.EventName : _eventName;
                return eventFullName.Length > MAX_NAME_LENGHT ? eventFullName.Substring(0, MAX_NAME_LENGHT) + "..." : eventFullName;
            }
            set
            {
                _eventName = value;
            }
        }
        /// <summary>
        /// Untruncated form, used for SessionContent.Name and the full title.
        /// </summary>
        public string FullEventName
        {
            get
            {
                return _attachedEvent.HasValue ? _attachedEvent.Value.EventName : _eventName;
            }
        }
        public string EventDate
        {
            get
            {
                return _eventDate;
            }
            set
            {
                _eventDate = value;
            }
        }

        public SelectFootageViewModel()
        {

            isNextEnabled = false;
            createFlow = CreateFlow.NewEvent;

            AttachedEvent = null;
            var now = DateTime.UtcNow;
            // Gives an upper-case month abbreviation, day and year from the current UTC time.
            EventDate = string.Format("{0} {1} {2}", now.ToString("MMM").ToUpper(), now.ToString("dd"), now.ToString("yyyy"));
            EventName = Utils.FormatDateForEventName(now);

            // An empty list, so the user adds everything through AddItem.
            FootageList = new ResizableListViewModel(new List<IMediaObjectBase>());

            ConstructorAction();
        }

        public SelectFootageViewModel(SessionContent content)
        {
            Task.Factory.StartNew(() =>
            {
                // Reporting runs off the calling thread, so the constructor does not wait for it.
                Reporter.Instance.SelectFootageOrThemesScreenEnterReport(Almelio.Desktop.ReportingSystem.Screen.SelectFootage, CreateFlow.NewEvent);
            });

            isNextEnabled = true;
            // The clone must come before UpdateSessionContent below, which clears and refills the
            // lists of the shared content object.
            oldSessionContent = content.Clone() as SessionContent;

            sessionContent = content;
            // Coming back from Summary keeps the content as given; any other return reloads the
            // latest selection snapshot from the navigation history.
            if (CustomNavigation.Instance.GetLastPage() != PageName.Summary)
            {
                UpdateSessionContent();
            }

            // Photos are added ahead of videos, so the list starts in that order with every item
            // selected, and the unselected items follow in AddToListUnselectedItems.
            List<IMediaObjectBase> mediaFromSession = new List<IMediaObjectBase>();
            mediaFromSession.AddRange(sessionContent.photoSrcPath);
            mediaFromSession.AddRange(sessionContent.videoSrcPath);

            AttachedEvent = null;
            var now = DateTime.UtcNow;
            EventDate = string.Format("{0} {1} {2}", now.ToString("MMM").ToUpper(), now.ToString("dd"), now.ToString("yyyy"));
            if (!String.IsNullOrEmpty(content.Name))
            {
                EventName = content.Name;
            }
            else
            {
                EventName = Utils.FormatDateForEventName(now);
            }
            FootageList = new ResizableListViewModel(mediaFromSession);
            // This must follow the FootageList assignment, since it adds tiles straight into that
            // ControlList.
            AddToListUnselectedItems(content.unselectedSrcPath);
            ConstructorAction();
        }

        public SelectFootageViewModel(Event currentEvent)
        {
            createFlow = CreateFlow.CurrentEvent;
            // Set before the list is built, so the first ItemsSelected read takes the event's
            // starting counts.
            isFromEvent = true;
            Task.Factory.StartNew(() =>
            {
                Reporter.Instance.SelectFootageOrThemesScreenEnterReport(Almelio.Desktop.ReportingSystem.Screen.SelectFootage, createFlow);
            });

            isNextEnabled = true;

            AttachedEvent = currentEvent;
            EventDate = string.Format("{0} {1} {2}", currentEvent.EventDate.ToString("MMM").ToUpper(),
                currentEvent.EventDate.ToString("dd"), currentEvent.EventDate.ToString("yyyy"));
            // The getter still reads from _attachedEvent, so this assignment only fills the
            // fallback field.
            EventName = currentEvent.EventName;
            FootageList = new ResizableListViewModel(currentEvent);
            ConstructorAction();
        }

        /// <summary>
        /// Needs FootageList already assigned and the event name already set, because it reads
        /// both.
        /// </summary>
        private void ConstructorAction()
        {
            RaisePropertyChanged("ItemsSelected");

            // The default view is shared by every binding on ControlList, so the filters set by
            // ViewAllCmd and ViewSelectedCmd change what all of them show.
            _view = CollectionViewSource.GetDefaultView(FootageList.ControlList);
            FootageList.ControlList.CollectionChanged += ControlList_CollectionChanged;
            FootageList.SelectTileEvent += FootageList_SelectTileEvent;

            // Resets any duration the incoming content carried to 30.
            sessionContent.Duration = 30;
            // This stores the full event name, not the display name that may be cut to 25
            // characters plus "...".
            sessionContent.Name = FullEventName;

            BackCmd = new RelayCommand(() =>
            {
                // Returning with nothing selected puts back the content as it was on arrival; this
                // needs both lists to be non-null and both to be empty.
                if (sessionContent.videoSrcPath != null && sessionContent.photoSrcPath != null &&
                    sessionContent.photoSrcPath.Count == 0 && sessionContent.videoSrcPath.Count == 0)
                {
                    sessionContent = oldSessionContent;
                }
                ViewModelBase vm = CustomNavigation.Instance.RedirectToBack(sessionContent);
                // With no earlier page, it returns to the events layout and selects menu index 1.
                if (vm == null)
                {
                    ViewModelLocator.Main.IsActionMenuVisible = true;
                    ViewModelLocator.Main.ViewSelectedIndex = 1;
                    ViewModelLocator.Main.CurrentPageVM = ViewModelLocator.EventsSimpleLayout;
                }
                else if (vm is MyMoviesViewModel)
                {
                    ViewModelLocator.Main.IsActionMenuVisible = true;
                    ViewModelLocator.Main.ViewSelectedIndex = 2;
                    ViewModelLocator.Main.CurrentPageVM = vm;
                }
                else
                {
                    // Drops the snapshot this screen pushed when moving forward, but always keeps
                    // the first entry.
                    if (CustomNavigation.Instance.SessionPhotosVideos.Count > 1)
                    {
                        CustomNavigation.Instance.SessionPhotosVideos.RemoveAt(CustomNavigation.Instance.SessionPhotosVideos.Count - 1);
                    }

                    ViewModelLocator.Main.IsActionMenuVisible = false;
                    ViewModelLocator.Main.ViewSelectedIndex = -1;
                    ViewModelLocator.Main.CurrentPageVM = vm;
                }

                return;
            });

            ToThemes = new RelayCommand(async () =>
            {
                _log.Debug("Processing ToThemes step...");
                // Runs the limit checks on a worker thread; ToThemesCommand catches and logs its
                // own exceptions, so the await does not rethrow them here.
                await Task.Run(() => ToThemesCommand());
            });

            AddItem = new RelayCommand(() =>
            {
                // Uses the WinForms dialog; a filter entry lists the extensions shown and does not
                // check file contents.
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.CheckPathExists = true;
                openFileDialog.Multiselect = true;
                openFileDialog.Title = "Select new footage";
                openFileDialog.ValidateNames = true;
                openFileDialog.Filter = "Media files (*.jpg;*.jpeg;*.mpg;*.avi;*.mov)|*.jpg;*.jpeg;*.mpg;*.avi;*.mov|" +
                    "Image files (*.jpg;*.jpeg)|*.jpg;*.jpeg|" +
                    "Video files (*.mpg;*.avi;*.mov)|*.mpg;*.avi;*.mov";
                try
                {
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        foreach (var filePath in openFileDialog.FileNames)
                        {
                            var mediaObject = MediaObjectFactory.CreateNew(filePath);
                            if (mediaObject != null)
                            {
                                // The tile is built only to test the file: a tile that comes out
                                // unselected marks the file as unusable, and the tile is then
                                // thrown away.
                                var newTile = new FootageTileViewModel(mediaObject);
                                _log.Debug("Creating new footage tile");

                                if (!newTile.IsSelected)
                                {
                                    _log.Debug("New footage is not valid");
                                    ShowNotificationAboutFileIsNotValid();
                                }
                                else
                                {
                                    // The list gets the media object, not this tile, and the add
                                    // runs on the UI thread.
                                    DispatcherHelper.RunAsync(() => { FootageList.AddFootageTileToList(mediaObject); });
                                }
                            }
                            else
                            {
                                // The factory returned null, meaning it could not make a media
                                // object from this path.
                                ShowNotificationAboutFileIsNotValid();
                            }

                        }
                    }
                }
                catch (IOException e)
                {
                    _log.Error("Failed to open footage item:", e);
                    // Assumes the main window is a MahApps MetroWindow, since the cast throws
                    // otherwise.
                    MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync((MahApps.Metro.Controls.MetroWindow)System.Windows.Application.Current.MainWindow, "File open error", string.Format("Unsupported media item format: {0}", e.Message));
                }
            });

            #region view all
            ViewAllCmd = new RelayCommand(() =>
            {
                // Clearing the filter shows every item again.
                _view.Filter = null;
            }
            );
            #endregion

            #region view selected
            ViewSelectedCmd = new RelayCommand(() =>
            {
                _view.Filter =
                   delegate(object item)
                   {
                       // Items that are not footage tiles always pass, so they stay visible under
                       // the selected-only filter.
                       if (item is FootageTileViewModel)
                       {
                           if ((item as FootageTileViewModel).IsSelected)
                           {
                               return true;
                           }
                           return false;
                       }
                       return true;
                   };
            }
             );
            #endregion
        }

        private void ShowNotificationAboutFileIsNotValid()
        {
            // Marshalled to the UI thread, since it can be called from the dialog loop.
            DispatcherHelper.RunAsync(() =>
            {
                System.Windows.MessageBox.Show("The chosen file cannot be used. Please select a different file.", "Unsupported file format", MessageBoxButton.OK);
            });
        }

        /// <summary>
        /// Every item must be an IVideoObject or an IImageObject, because anything else fails the
        /// cast in the else branch; a null list is ignored.
        /// </summary>
        private void AddToListUnselectedItems(IList<IMediaObjectBase> items)
        {
            if (items != null)
            {
                foreach (IMediaObjectBase item in items)
                {
                    FootageTileViewModel tile = null;
                    if (item is IVideoObject)
                    {
                        tile = new FootageTileViewModel((IVideoObject)item);
                    }
                    else
                        tile = new FootageTileViewModel((IImageObject)item);

                    tile.IsSelected = false;
                    // Any property change on these tiles re-raises ItemsSelected, which covers
                    // selection toggles on the restored items.
                    tile.PropertyChanged += tile_PropertyChanged;
                    // Adding to ControlList fires ControlList_CollectionChanged once per item.
                    FootageList.ControlList.Add(tile);
                }
            }
        }

        /// <summary>
        /// Modal; does nothing while an UpgradeAccountWindow is already open, so repeated clicks
        /// open only one.
        /// </summary>
        private void ShowUpgradeNotification(string title, string message, string header, string purchaseFlow)
        {
            if (!IsOpened())
            {
                UpgradeAccountWindow upgradeAccountWindow = new UpgradeAccountWindow();
                NotificationViewModel vm = new NotificationViewModel(title, message, header, purchaseFlow);
                upgradeAccountWindow.DataContext = vm;
                upgradeAccountWindow.ShowDialog();
            }
        }

        private void ShowAddFootagePopUp(string title, string message, string caption)
        {
            AddFootagePopUp addFootagePopUp = new AddFootagePopUp();
            NotificationViewModel vm = new NotificationViewModel(title, message, caption);
            addFootagePopUp.DataContext = vm;
            addFootagePopUp.ShowDialog();
        }

        ///// <summary>
        ///// check is Window popUp is opened
        ///// </summary>
        private bool IsOpened()
        {
            // Scans all open application windows by their type.
            foreach (Window item in System.Windows.Application.Current.Windows)
            {
                if (item is UpgradeAccountWindow)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the total file size in MiB (bytes / 1048576). For example, files of 1,572,864
        /// and 2,621,440 bytes give 4.0. FileInfo.Length throws FileNotFoundException for a missing
        /// file.
        /// </summary>
        private double GetTotalSize(IList<IImageObject> photos, IList<IVideoObject> video)
        {
            double total = 0;

            for (int i = 0; i < photos.Count; i++)
            {
                total += new System.IO.FileInfo(photos[i].SrcPath).Length;
            }
            for (int i = 0; i < video.Count; i++)
            {
                total += new System.IO.FileInfo(video[i].SrcPath).Length;
            }

            return total / 1048576;
        }

        /// <summary>
        /// The counter argument is ignored, since the count is recomputed from the list.
        /// </summary>
        private void FootageList_SelectTileEvent(object sender, int counter)
        {
            RaisePropertyChanged("ItemsSelected");
        }

        void tile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("ItemsSelected");
        }

        void ControlList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Enables Next once any item exists, unless Done mode is on. It never disables Next,
            // even when the list empties.
            if (FootageList.ControlList.Count > 0)
            {
                if (!IsDoneEnabled)
                {
                    IsNextEnabled = true;
                }

            }
            RaisePropertyChanged("ItemsSelected");
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Default collection view of ControlList, set in ConstructorAction; the two view commands
        /// change its filter.
        /// </summary>
        private ICollectionView _view;
        private bool isNextEnabled;

        private bool _isDoneEnabled;


        /// <summary>
        /// update selected footage List in session content if user is navigate back from summary page
        /// </summary>
        private void UpdateSessionContent()
        {
            // With no snapshot in the history, the content passed in keeps its lists as they are.
            if (CustomNavigation.Instance.SessionPhotosVideos.Count > 0)
            {
                sessionContent.photoSrcPath.Clear();
                sessionContent.videoSrcPath.Clear();
                sessionContent.unselectedSrcPath.Clear();

                // The latest snapshot is the one pushed by the last forward move from this screen.
                var last = CustomNavigation.Instance.SessionPhotosVideos.Last();

                foreach (var photo in last.SessionPhotos)
                {
                    this.sessionContent.photoSrcPath.Add(photo);
                }
                foreach (var video in last.SessionVideos)
                {
                    this.sessionContent.videoSrcPath.Add(video);
                }
                foreach (var unselected in last.SessionUnselected)
                {
                    this.sessionContent.unselectedSrcPath.Add(unselected);
                }
            }
        }

        /// <summary>
        /// check conditions before move to themes page
        /// </summary>
        private async Task ToThemesCommand()
        {
            try
            {
                #region retrieve default images per video and maximum files to select

                UserSettings userSettings = SingletonBase<UserInfoService>.Instance.UserSettings;
                // Outside Done mode, the navigation history is cleared before the checks, whether
                // or not the move forward then succeeds.
                if (!IsDoneEnabled)
                {
                    CustomNavigation.Instance.ClearNavList();
                }
                if (userSettings == null)
                {
                    // Cached settings are used when present; otherwise the settings come from the
                    // API. A null from the API would throw below and end up in the catch block.
                    userSettings = await SimpleIoc.Default.GetInstance<IApiClient>().GetUserSettings();
                }
                #endregion

                // New list instances are assigned rather than the existing ones being cleared, and
                // they are rebuilt from the tiles every time the command runs.
                sessionContent.photoSrcPath = new List<IImageObject>();
                sessionContent.videoSrcPath = new List<IVideoObject>();
                sessionContent.unselectedSrcPath = new List<IMediaObjectBase>();
                photoDuration = userSettings.general.session_limit.image_pt;
                // This walks ControlList, not the view, so unselected tiles reach unselectedSrcPath
                // even with the selected-only filter on. The Contains checks drop a media object
                // that appears in more than one tile.
                foreach (FootageTileViewModel footageTile in FootageList.ControlList.OfType<FootageTileViewModel>())
                {
                    if (footageTile.IsSelected && footageTile.IsVideo && !sessionContent.videoSrcPath.Contains((IVideoObject)footageTile.MediaObject))
                    {
                        sessionContent.videoSrcPath.Add((IVideoObject)footageTile.MediaObject);
                    }
                    else if (footageTile.IsSelected && !footageTile.IsVideo && !sessionContent.photoSrcPath.Contains((IImageObject)footageTile.MediaObject))
                    {
                        sessionContent.photoSrcPath.Add((IImageObject)footageTile.MediaObject);
                    }
                    else if (!footageTile.IsSelected && !sessionContent.unselectedSrcPath.Contains(footageTile.MediaObject))
                    {
                        sessionContent.unselectedSrcPath.Add(footageTile.MediaObject);
                    }
                }

                // Sizes and durations are taken over the selected items only.
                long footageDuration = Utils.GetFootageDuration(sessionContent.photoSrcPath, sessionContent.videoSrcPath);
                int totalSize = Convert.ToInt32(GetTotalSize(sessionContent.photoSrcPath, sessionContent.videoSrcPath));
                #region check client plan
                // True when the user has an active package. It decides between the upgrade dialogs
                // and the add-footage pop-ups below.
                bool isUpgradeOpened = userSettings.active_package != null ? true : false;
                bool isOverLimit = sessionContent.photoSrcPath.Count > userSettings.general.session_limit.max_images ||
                     sessionContent.videoSrcPath.Count > userSettings.general.session_limit.max_clips ? true : false;

                // This is the exact negation of isOverLimit.
                bool isUnderLimit = (sessionContent.photoSrcPath.Count <= userSettings.general.session_limit.max_images &&
                     sessionContent.videoSrcPath.Count <= userSettings.general.session_limit.max_clips) ? true : false;
                bool isDurationOverLimit = userSettings.general.session_limit.max_duration < footageDuration;

                // True when there is at least the minimum total source. For example, with
                // min_total_src 30, footage of 30 passes and 29 does not.
                bool isFootageDurationOverLimit = footageDuration >= userSettings.general.session_limit.min_total_src;
                #endregion

                // The branches are tested in order, and count limits win over duration. For
                // example, with max_images 50, max_clips 10 and no package, 60 photos give the
                // upgrade dialog even when the duration is also too long. The final else is
                // reached only when counts and duration are within limits but the footage is below
                // the minimum.
                if (isFootageDurationOverLimit && !isDurationOverLimit && isUnderLimit)
                {
                    _log.Debug("Conditions OK. Opening Movie themes");
                    // The report runs on its own task and does not hold up navigation.
                    Task.Factory.StartNew(() =>
                    {
                        SendFootageDone();
                    });
                    if (!IsDoneEnabled)
                    {
                        CustomNavigation.Instance.UpdateNavList(PageName.Footage);
                        // Pushes the snapshot that BackCmd later pops and that
                        // UpdateSessionContent reloads.
                        CustomNavigation.Instance.SessionPhotosVideos.Add(new SessionPhotoVideoItems(sessionContent.photoSrcPath, sessionContent.videoSrcPath, sessionContent.unselectedSrcPath));
                        ViewModelLocator.Main.CurrentPageVM = new MoviesThemesViewModel(sessionContent, createFlow);
                    }
                    else
                    {
                        // Done mode returns to the summary page with the NewEvent flow, whatever
                        // createFlow is, and then leaves Done mode.
                        ViewModelLocator.Main.CurrentPageVM = new SummaryViewModel(sessionContent, CreateFlow.NewEvent);
                        IsDoneEnabled = false;
                    }
                }
                else if (!isUpgradeOpened && isOverLimit)
                {
                    // Dialogs must open on the UI thread, because this method runs on a worker
                    // thread.
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        string purchaseFlow = "";
                        if (sessionContent.photoSrcPath.Count > userSettings.general.session_limit.max_images)
                        {
                            purchaseFlow = "photos limit";
                        }
                        // Checked after photos, so when both counts are over the limit the flow is
                        // reported as "videos limit".
                        if (sessionContent.videoSrcPath.Count > userSettings.general.session_limit.max_clips)
                        {
                            purchaseFlow = "videos limit";
                        }
                        ShowUpgradeNotification(string.Format(Resources.UpgradeAccountTitle,
                        userSettings.general.session_limit.max_images, userSettings.general.session_limit.max_clips),
                        null, Resources.UpgradeAccountHeader, purchaseFlow);
                    });
                }
                else if (!isUpgradeOpened && isDurationOverLimit)
                {
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        string purchaseFlow = "";
                        if (isDurationOverLimit)
                        {
                            purchaseFlow = "video length limit";
                        }
                        // Overrides the duration label when the rounded MiB total is over max_size
                        // as well.
                        if (totalSize > userSettings.general.session_limit.max_size)
                        {
                            purchaseFlow = "upload size limit";
                        }
                        ShowUpgradeNotification(string.Format(Resources.UpgradeAccountTitleDurationSize, userSettings.general.session_limit.max_duration / 60),
                        null, Resources.UpgradeAccountHeader, purchaseFlow);
                    });
                }
                else if (isUpgradeOpened && isOverLimit)
                {
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ShowAddFootagePopUp("", string.Format(Resources.ToMatchFotosVideos, userSettings.general.session_limit.max_images, userSettings.general.session_limit.max_clips),
               Resources.AddMoreFootageHeader);
                    });
                }
                else if (isUpgradeOpened && isDurationOverLimit)
                {
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ShowAddFootagePopUp("",
                        string.Format(Resources.ToBigSizeOrDuration, userSettings.general.session_limit.max_duration / 60), Resources.AddMoreFootageHeader);
                    });
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        // The second argument is min_total_src divided by image_pt.
                        ShowAddFootagePopUp(Resources.AddMoreFootageTitle, string.Format(Resources.AddMoreFootageMessage, userSettings.general.session_limit.min_total_src, userSettings.general.session_limit.min_total_src / userSettings.general.session_limit.image_pt),
                Resources.AddMoreFootageHeader);
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing source file or missing settings, is only logged,
                // and the user stays on this screen with nothing shown.
                _log.Error("Failed to retrieve user movies", ex);
                _log.Info("exception:" + "Class SelectFootageViewModel, command ToThemes->" + ex.Message);
            }
        }

        private void SendFootageDone()
        {
            // Reports the starting counts, then the added counts as final minus starting. For
            // example, an event that started with 2 videos and 3 photos and ends with 4 and 5
            // reports 2 videos added, 2 photos added and 4 in total.
            Reporter.Instance.SelectFootageDoneReport(createFlow, numSourceVideos, numSourcePhotos, numSourceVideos + numSourcePhotos,
                sessionContent.videoSrcPath.Count - numSourceVideos, sessionContent.photoSrcPath.Count - numSourcePhotos,
                (sessionContent.photoSrcPath.Count + sessionContent.videoSrcPath.Count) - (numSourcePhotos + numSourceVideos));
        }
    }
}
