/*
 * Drives the theme-choice screen. The constructor turns on IsLoading and starts a background task.
 * That task loads the theme catalogue into the shared ThemesContext cache, but only if the cache
 * is empty. It wraps the catalogue in a ResizableListViewModel, hooks each tile's play and select
 * events, and finally clears IsLoading. Play events stop the previous tile's preview whenever the
 * source changes. Selecting a theme writes it into the shared SessionContent, logs the page in the
 * navigation journal and opens a theme-filtered tracks view.
 */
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
using System;
using System.Linq;
using NLog;

namespace Almelio.Desktop.BackgroundApp.ViewModel {
    class MoviesThemesViewModel : ViewModelBase {
        private readonly Logger _log;
        private SessionContent sessionContent;

        public SessionContent SessionContent {
            get { return sessionContent; }
            // This setter raises no change notification, so a bound view does not see a replaced
            // session.
            set {
                sessionContent = value;
            }
        }

        private ResizableListViewModel _themeList;

        public ResizableListViewModel ThemeList {
            get { return _themeList; }
            set {
                // Returning on the same instance avoids a redundant notification.
                if (_themeList == value)
                    return;
                _themeList = value;
                RaisePropertyChanged("ThemeList");
            }
        }

        private bool _isLoading;
        public bool IsLoading {
            get { return _isLoading; }
            set {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        private string _currLoadStatus;
        public string CurrentLoadStatus {
            get { return _currLoadStatus; }
            set {
                _currLoadStatus = value;
                RaisePropertyChanged("CurrentLoadStatus");
            }
        }

        public CreateFlow? createFlow { get; set; }

        #region Commands

        public RelayCommand BackToFootage { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// These hold the last previewed source and the tile that played it, so a later preview can
        /// stop it.
        /// </summary>
        private string oldSource = "";
        private ThemeTileViewModel oldSender;

        #endregion

        public MoviesThemesViewModel(SessionContent sessionContent, CreateFlow? createFlow = default(CreateFlow?)) {

            _log = LogManager.GetCurrentClassLogger();
            try {
                IsLoading = true;
                SessionContent = sessionContent;
                // A null argument becomes the enum's default value, so the property holds a value
                // after construction.
                this.createFlow = createFlow.HasValue ? createFlow : default(CreateFlow);
                _log.Debug("Initializing themes layout");
                // The async lambda makes StartNew return before the fetch finishes, so the
                // constructor does not wait. The properties below are set from a pool thread.
                Task.Factory.StartNew(async () => {
                    try {
                            CurrentLoadStatus = "Retrieving theme...";
                            // The catalogue is fetched only once. Later instances reuse the cached
                            // list.
                            if (ThemesContext.Instance.ThemeDb == null) {
                                //get the complete list
                                ThemesContext.Instance.ThemeDb = await SimpleIoc.Default.GetInstance<IApiClient>().GetMovieTheme();
                            }
                            ThemeList = new ResizableListViewModel(ThemesContext.Instance.ThemeDb);
                            // Cast throws if any control is not a ThemeTileViewModel. The catch
                            // below logs it.
                            foreach (var item in ThemeList.ControlList.Cast<ThemeTileViewModel>()) {
                                item.ThemeSelectedEvent +=
                                    MoviesThemesViewModel_ThemeSelectedEvent;
                                item.PlayThemeEvent += MoviesThemesViewModel_PlayThemeEvent;
                                item.CreateFlow = this.createFlow;
                            }
                        }
                        catch (Exception ex) {
                            _log.Error("MoviesThemesViewModel, load themes exception: ", ex);
                        }
                    finally {
                        // This sits in finally so the loading state ends on failure too.
                        IsLoading = false;
                    }
                });

                BackToFootage = new RelayCommand(() => {
                    ViewModelLocator.Main.CurrentPageVM = CustomNavigation.Instance.RedirectToBack(SessionContent);
                });

                Reporter.Instance.SelectFootageOrThemesScreenEnterReport(Screen.Themes, this.createFlow);

            }
            catch (Exception ex) {
                // Only errors from the synchronous setup reach here. Errors from the load task are
                // handled inside it.
                _log.Info("exception: class MoviesThemesViewModel, constructor ->" + ex.Message);
            }
        }

        /// <summary>
        /// Example: tile A plays "a", and nothing is stopped because oldSender is still null. Tile
        /// B then plays "b", which differs, so A is stopped and B is stored. A repeat of "b" stops
        /// nothing.
        /// </summary>
        void MoviesThemesViewModel_PlayThemeEvent(object sender, string source) {
            //stop other theme which still plays
            if (oldSource != source) {
                //store the source
                oldSource = source;
                //stop the old one
                if (oldSender != null) {
                    oldSender.StopTheme();
                }
            }
            //store the sender
            oldSender = sender as ThemeTileViewModel;
        }

        void MoviesThemesViewModel_ThemeSelectedEvent(object sender, ThemeSelectedEventArgs e) {

            //update movies session
            SessionContent.ThemeID = Convert.ToInt32(e.themeId);
            SessionContent.ThemeName = e.themeName;
            SessionContent.ThemeThumbnail = e.themeThumbnail;

            //update navigation list
            CustomNavigation.Instance.UpdateNavList(PageName.Themes);

            CustomNavigation.Instance.ThemesJournal.Add(new ThemePage(Convert.ToInt32(e.themeId), e.themeName, e.themeThumbnail));
            //navigate to music
            ViewModelLocator.Main.CurrentPageVM = new TracksViewModel(TrackFilter.theme, SessionContent, createFlow);
        }

        /// <summary>
        /// This performs the same back redirect as the BackToFootage command.
        /// </summary>
        private void GoBack() {
            ViewModelLocator.Main.CurrentPageVM = CustomNavigation.Instance.RedirectToBack(SessionContent);
        }

    }
}
