/*
 * Loads the tracks of the session's theme from the server on a pool task, wiring each tile's
 * select and play events before the list is published. Play events keep a single preview playing
 * by stopping the tile that played before. Selecting a tile copies the track into SessionContent,
 * records it in the navigation journal and opens the summary page with the same create flow. The
 * back command stops any preview and returns through the navigation history.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.ReportingSystem;
using NLog;

namespace Almelio.Desktop.BackgroundApp.ViewModel {
    public enum TrackFilter {
        theme
    }

    /// <summary>
    /// The tracks page: lists the tracks of the session's theme; choosing one puts it in the
    /// session content and opens the summary.
    /// </summary>
    class TracksViewModel : ViewModelBase {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private ResizableListViewModel _trackList;
        private bool _isLoading;
        /// <summary>
        /// The tile whose preview played last. It stays null until a play event arrives, and
        /// StopPlaying does nothing while it is null.
        /// </summary>
        private TrackTileViewModel oldSender;

        public SessionContent SessionContent { get; set; }
        public TrackFilter Filter { get; private set; }
        /// <summary>
        /// Passed unchanged to SummaryViewModel when a track is chosen.
        /// </summary>
        public CreateFlow? createFlow { get; set; }

        public RelayCommand BackToThemes { get; set; }

        public ResizableListViewModel TrackList {
            get { return _trackList; }
            set {
                _trackList = value;
                RaisePropertyChanged("TrackList");
            }
        }

        public bool IsLoading {
            get { return _isLoading; }
            set {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public string ThemeName {
            // Read through to SessionContent on every access; no change notification is raised for
            // it.
            get { return SessionContent.ThemeName; }
        }

        public TracksViewModel(TrackFilter filter, SessionContent sessionContent, CreateFlow? createFlow = null) {
            Filter = filter;
            SessionContent = sessionContent;
            this.createFlow = createFlow;
            // Set before the task starts, so the view shows loading until the finally block clears
            // it, whether the load succeeded or failed.
            IsLoading = true;
            Task.Run(async () => {
                try {
                    var tracks = await SimpleIoc.Default.GetInstance<IApiClient>().GetTrackByTheme(SessionContent.ThemeID.ToString());
                    var list = new ResizableListViewModel(tracks);
                    // Handlers are attached before TrackList is assigned, so no tile reaches the
                    // view without them. The Cast throws if a control is not a TrackTileViewModel,
                    // and that case ends in the catch below.
                    foreach (var item in list.ControlList.Cast<TrackTileViewModel>()) {
                        item.TrackSelectedEvent += TrackSelected;
                        item.PlayTrackEvent += PlayTrack;
                    }
                    // Assigned from the pool thread. If the load fails, TrackList keeps its
                    // earlier value.
                    TrackList = list;
                }
                catch (Exception ex) {
                    // Only the exception message is logged; the stack trace is not.
                    _log.Error("TracksViewModel, load tracks exception: {0}", ex.Message);
                }
                finally {
                    IsLoading = false;
                }
            });

            BackToThemes = new RelayCommand(() => {
                StopPlaying();
                ViewModelLocator.Main.CurrentPageVM = CustomNavigation.Instance.RedirectToBack(SessionContent);
            });
        }

        private void StopPlaying() {
            if (oldSender != null)
                oldSender.StopTrack();
        }

        /// <summary>
        /// One preview at a time: the tile that played before is stopped.
        /// </summary>
        void PlayTrack(object sender, string source) {
            // Playing the same tile again does not stop it; a different tile stops the previous
            // one. The sender is then remembered, or null if it is not a TrackTileViewModel.
            if (oldSender != null && oldSender != sender)
                oldSender.StopTrack();
            oldSender = sender as TrackTileViewModel;
        }

        /// <summary>
        /// A library track goes to the server by its id (the movie's meta); AudioTrackSource stays
        /// for a local audio file, which the pipeline uploads.
        /// </summary>
        void TrackSelected(object sender, EventArgs e) {
            StopPlaying();
            var track = ((TrackTileViewModel)sender).Track;
            // track.id is a string. Convert.ToInt32 gives 0 for null and throws FormatException
            // for text that is not a number.
            SessionContent.AudioTrackID = Convert.ToInt32(track.id);
            SessionContent.TrackName = track.title;
            SessionContent.TrackAuthor = track.artist;
            SessionContent.TrackThumbnail = track.thumb;

            // The journal entry takes AudioTrackSource as it already stands, since this method
            // does not change it.
            CustomNavigation.Instance.TracksJournal.Add(new TrackPage {
                TrackId = SessionContent.AudioTrackID,
                TrackName = track.title,
                TrackAuthor = track.artist,
                TrackThumbnail = track.thumb,
                TrackAudioSource = SessionContent.AudioTrackSource
            });
            CustomNavigation.Instance.UpdateNavList(PageName.Tracks);
            // The summary page receives the same SessionContent object, now holding the chosen
            // track.
            ViewModelLocator.Main.CurrentPageVM = new SummaryViewModel(SessionContent, createFlow);
        }
    }
}
