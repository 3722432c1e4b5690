/*
 * Drives one event tile in its idle form: it swaps between a normal and a hover look, hides an
 * event's files, opens the footage editor and starts a semi-automatic movie session. The session
 * command first swaps the shared CurrentTileVM to a preparation tile. A background task then loads
 * the user's settings, picks footage, checks it against the plan limits, and creates and starts
 * the session. Progress and error events from the session move CurrentTileVM on to the started,
 * in-progress or normal tile. Every failure path puts this tile back as CurrentTileVM, which lets
 * CreateSessionCmd run again.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.View;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.Media.Database;
using Almelio.Desktop.ReportingSystem;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Acts as its own starting tile: the constructor assigns this instance to CurrentTileVM, and
    /// the later tiles receive it as their argument.
    /// </summary>
    public class NormalEventTileViewModel : BaseEventTileViewModel
    {
        private const int CONVERT_TO_SECONDS_VALUE = 10000000;

        private const int PHOTO_DURATION = 3;

        private ICommand _loadedCommand;

        private ICommand _unloadedCommand;

        private ICommand _mouseLeaveCommand;

        private ICommand _mouseEnterCommand;

        private ICommand _hideEvent;

        private bool _isNormalState;

        public bool IsMouseStillOver { get; set; }

        public ICommand LoadedCommand
        {
            get
            {
                return _loadedCommand;
            }
            set
            {
                _loadedCommand = value;

                RaisePropertyChanged("LoadedCommand");
            }
        }

        public ICommand UnloadedCommand
        {
            get
            {
                return _unloadedCommand;
            }
            set
            {
                _unloadedCommand = value;

                RaisePropertyChanged("UnloadedCommand");
            }
        }

        public ICommand MouseLeaveCommand
        {
            get
            {
                return _mouseLeaveCommand;
            }
            set
            {
                _mouseLeaveCommand = value;

                RaisePropertyChanged("MouseLeaveCommand");
            }
        }

        public ICommand MouseEnterCommand
        {
            get
            {
                return _mouseEnterCommand;
            }
            set
            {
                _mouseEnterCommand = value;

                RaisePropertyChanged("MouseEnterCommand");
            }
        }

        public ICommand HideEvent
        {
            get
            {
                // Built on first read and reused, so each later binding gets the same command
                // instance.
                if (_hideEvent == null)
                {
                    _hideEvent = new RelayCommand(() =>
                    {
                        var hideEventHelper = new HideEventHelper();

                        // Marks the source path of every footage item in the event as hidden, and
                        // only then broadcasts HIDE_EVENT with this tile as the sender.
                        hideEventHelper.MarkAsHiddenFiles(CurrentEventModel.Footage.Select(x => x.SrcPath).ToList());
                        Messenger.Default.Send(new NotificationMessage(this, Message.HIDE_EVENT.Notification));
                    });
                }

                return _hideEvent;
            }
        }

        /// <summary>
        /// Начинает процесс создания сессии для конкретного евента
        /// </summary>
        public ICommand CreateSessionCmd { get; set; }

        /// <summary>
        /// Перенаправляет в окно загрузки фотографий для редактирования эвента
        /// </summary>
        public ICommand EditEventCmd { get; set; }

        public bool IsNormalState
        {
            get
            {
                return _isNormalState;
            }
            set
            {
                _isNormalState = value;
                // IsHoverState is derived from the same field, so both notifications must be
                // raised or a hover binding would keep a stale value.
                RaisePropertyChanged("IsNormalState");
                RaisePropertyChanged("IsHoverState");
            }
        }

        public bool IsHoverState
        {
            get
            {
                return !_isNormalState;
            }
        }

        private readonly DispatcherTimer _delaytimer = new DispatcherTimer();

        #region Ctors

        /// <summary>
        /// Starts in the normal state with four gallery images, and builds every command before
        /// CurrentTileVM is set at the end.
        /// </summary>
        public NormalEventTileViewModel(Event item)
            : base(item)
        {
            CURRENT_GALLERY_IMAGE_AMOUNT = 4;

            IsNormalState = true;

            // Hides the action menu before it swaps the main page to a footage selector built from
            // the attached event.
            EditEventCmd = new RelayCommand(() =>
            {
                Reporter.Instance.EditEventReport();
                var sfvm = new SelectFootageViewModel(CurrentEventModel.AttachedEvent);
                ViewModelLocator.Main.IsActionMenuVisible = false;
                ViewModelLocator.Main.CurrentPageVM = sfvm;
            });

            // Loaded and Unloaded pair this tile's registration with the base class, so each load
            // is matched by an unregister when the view goes away.
            LoadedCommand = new RelayCommand(() =>
            {
                Register(this);
            });

            UnloadedCommand = new RelayCommand(() =>
            {
                Unregister(this);
            });

            // Leaving returns to four gallery images and the normal look; entering, below, shows
            // one image and the hover look.
            MouseLeaveCommand = new RelayCommand(() =>
            {
                CURRENT_GALLERY_IMAGE_AMOUNT = 4;
                IsNormalState = true;
            });

            MouseEnterCommand = new RelayCommand(() =>
            {
                CURRENT_GALLERY_IMAGE_AMOUNT = 1;
                IsNormalState = false;
            });

            CreateSessionCmd = new RelayCommand(() =>
            {
                // Without internet the click does nothing: the tile stays as it is and no message
                // is shown.
                if (!NetworkStatusServiceUpdated.Instance.NLM.IsConnectedToInternet)
                {
                    return;
                }

                // Swapping the tile before the worker starts turns CreateSessionCmd off: its
                // CanExecute allows a start only while CurrentTileVM is a NormalEventTileViewModel,
                // so a second click cannot start a second session for the same event.
                CurrentTileVM = new SessionStartedPreparationEventTileViewModel(this);

                // The work runs off the UI thread, so any later dialog has to be marshalled back
                // through the dispatcher.
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        _log.Debug("Starting semi-automatic session on {0} event", CurrentEventModel.EventName);

                        var api = SimpleIoc.Default.GetInstance<IApiClient>();

                        // Cached settings are used when present; otherwise they are fetched once
                        // and stored. A null reply throws, and the general catch below logs it and
                        // resets the tile.
                        var settings = SingletonBase<UserInfoService>.Instance.UserSettings;

                        if (settings == null)
                        {
                            // .Result blocks only this background worker until the server answers,
                            // not the UI thread.
                            settings = api.GetUserSettings().Result;
                            if (settings == null)
                            {
                                throw new Exception("Can't get user settings from server");
                            }

                            SingletonBase<UserInfoService>.Instance.UserSettings = settings;
                        }

                        var tasl_id = settings.active_package == null ? (int?)null : settings.active_package.id;

                        var content = new SessionContent();

                        content.Name = CurrentEventModel.AttachedEvent.EventName;
                        content.IsAuthomatic = false;

                        var processor = SimpleIoc.Default.GetInstance<IEventProcessor>();

                        // Items returned by the processor that are neither images nor videos fall
                        // into neither list below and are left out of the session.
                        var bestFootage = processor.SelectBestFootage(CurrentEventModel.Footage.ToList());

                        content.photoSrcPath = new List<IImageObject>(bestFootage.OfType<IImageObject>());
                        content.videoSrcPath = new List<IVideoObject>(bestFootage.OfType<IVideoObject>());

                        // The total duration from both lists drives the minimum check below and
                        // the maximum check in IsWithinSessionLimits.
                        var footageDuration = Utils.GetFootageDuration(content.photoSrcPath, content.videoSrcPath);

                        // Equality also fails here: with a minimum of 10, a duration of 10 is
                        // rejected, and only 11 or more goes on.
                        if (footageDuration <= settings.general.session_limit.min_total_src)
                        {
                            CurrentTileVM = this;
                            // Invoke is synchronous, so the worker waits until the modal pop-up
                            // closes before it returns.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ShowWarningPopUp("ERROR", "Event not valid. Some items are not available. Please recreate the event.", "BACK");
                            });
                            return;
                        }


                        if (IsWithinSessionLimits(settings, content, footageDuration))
                        {
                            var session = SessionPipeline.CreateSession(content);
                            // Each report first copies the message and progress onto the event
                            // model, then may advance the tile.
                            session.ReportProgress += (object sender, SessionProgressEventArgs status) =>
                            {
                                CurrentEventModel.FootageInfo = status.EventMessage;
                                CurrentEventModel.SessionStatus = status.Progress;

                                // The first report above zero swaps to the started tile. If that
                                // first report is already 100, this branch wins, so the
                                // in-progress tile only comes from a later 100.
                                if (status.Progress > 0 && !(CurrentTileVM is SessionStartedEventTileViewModel))
                                {
                                    CurrentTileVM = new SessionStartedEventTileViewModel(this);
                                }
                                else if (status.Progress == 100.0d)
                                {
                                    // With a started tile in place, reaching 100 hands the session
                                    // id and content to the in-progress tile and clears the status
                                    // text.
                                    CurrentTileVM = new InProgressEventTileViewModel(this, session.VsId, content);
                                    CurrentEventModel.FootageInfo = string.Empty;
                                }
                            };

                            session.ReportError += (object sender, SessionErrorEventArgs error) =>
                            {
                                // FATAL and FILE_NOT_FOUNDED reset the tile and show a dialog.
                                // CANCEL resets without a dialog. Any other level is only logged,
                                // and the tile stays as it is.
                                if (error.ErrLvl == SessionErrorEventArgs.ERROR_LEVEL.FATAL)
                                {
                                    ResetToNormalState();

                                    _log.Error("Session {0} creation error: {1}", session.VsId, error.Msg);
                                    DispatcherHelper.CheckBeginInvokeOnUI(async () =>
                                    {
                                        await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Movie creation error", "Sorry, there was a problem creating your movie. Please try again");
                                    });
                                }
                                else if (error.ErrLvl == SessionErrorEventArgs.ERROR_LEVEL.CANCEL)
                                {
                                    ResetToNormalState();
                                }
                                else if (error.ErrLvl == SessionErrorEventArgs.ERROR_LEVEL.FILE_NOT_FOUNDED)
                                {
                                    ResetToNormalState();
                                    DispatcherHelper.CheckBeginInvokeOnUI(async () =>
                                    {
                                        await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Movie creation error", "events should be re-scanned to find moved or deleted files");
                                    });
                                }
                                else
                                {
                                    _log.Error("Recovery error: {0}", error.Msg);
                                }
                            };

                            // A session id of 0 counts as failed creation: the tile is restored
                            // and StartSession is never reached, so the handlers above receive no
                            // events.
                            if (session.VsId == 0)
                            {
                                _log.Error("Failed to create semi authomatic session");
                                CurrentTileVM = this;

                                DispatcherHelper.CheckBeginInvokeOnUI(async () =>
                                {
                                    await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Event creation error", "No connection to server. Can't start session.");
                                });

                                return;
                            }
                            else
                            {
                                // Reporting is sent before the session starts and does not block
                                // it, because SendReport returns at once.
                                SendReport(session.VsId, content);
                            }

                            // Further tile changes come only from the ReportProgress and
                            // ReportError handlers attached above.
                            await SessionPipeline.StartSession(session);
                        }
                        else
                        {
                            // Restoring the tile first re-enables CreateSessionCmd while the user
                            // reads the message.
                            CurrentTileVM = this;
                            // Users with no active package get the upgrade window; users with a
                            // package are asked to adjust their footage instead. Both messages
                            // state the image and clip maximums.
                            if (settings.active_package == null)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ShowUpgradeNotification(
                                        string.Format(Properties.Resources.UpgradeAccountTitle,
                                            settings.general.session_limit.max_images,
                                            settings.general.session_limit.max_clips),
                                            null,
                                            Properties.Resources.UpgradeAccountHeader
                                    );
                                });
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ShowWarningPopUp("",
                                        string.Format(Properties.Resources.ToMatchFotosVideos,
                                            settings.general.session_limit.max_images,
                                            settings.general.session_limit.max_clips),
                                            Properties.Resources.AddMoreFootageHeader
                                    );
                                });
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // A missing or moved file surfaces as IOException and gets the same rescan
                        // message as a FILE_NOT_FOUNDED session error.
                        ResetToNormalState();
                        DispatcherHelper.CheckBeginInvokeOnUI(async () =>
                        {
                            await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Movie creation error", "events should be re-scanned to find moved or deleted files");
                        });
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, including the missing-settings exception, is only
                        // logged; the user sees the tile return to normal with no dialog.
                        _log.Error("Semi authomatic session exception: ", ex);
                        ResetToNormalState();
                    }
                });

            }, () => CurrentTileVM is NormalEventTileViewModel);

            _log.Debug("Initialization finished. Setting starting VM");
            // Making this tile current is what makes CreateSessionCmd's CanExecute true from the
            // start.
            CurrentTileVM = this;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The plan's limits on duration, photos and clips, all inclusive.
        /// </summary>
        internal static bool IsWithinSessionLimits(WebApi.Objects.UserSettings settings, SessionContent content, long footageDuration)
        {
            // Each bound is inclusive. With max_images of 50, 50 photos pass and 51 fail; all
            // three checks must hold.
            return footageDuration <= settings.general.session_limit.max_duration
                && content.photoSrcPath.Count <= settings.general.session_limit.max_images
                && content.videoSrcPath.Count <= settings.general.session_limit.max_clips;
        }

        /// <summary>
        /// Does nothing if an upgrade window is already open, so repeated failures never stack
        /// windows.
        /// </summary>
        private void ShowUpgradeNotification(string title, string message, string caption)
        {
            if (!Utils.IsWindowOpened<UpgradeAccountWindow>(""))
            {
                var vm = new NotificationViewModel(title, message, caption, "photos limit, videos limit", null);

                var win = new UpgradeAccountWindow
                {
                    DataContext = vm
                };

                // ShowDialog is modal; the dispatcher Invoke that calls this returns only after
                // the window closes.
                win.ShowDialog();
            }
        }

        /// <summary>
        /// Shows at most one footage pop-up at a time, and it is modal in the same way as the
        /// upgrade window.
        /// </summary>
        private void ShowWarningPopUp(string title, string message, string caption)
        {
            if (!Utils.IsWindowOpened<AddFootagePopUp>(""))
            {
                var win = new AddFootagePopUp();

                var vm = new NotificationViewModel(title, message, caption, null, null);
                win.DataContext = vm;

                win.ShowDialog();
            }
        }

        /// <summary>
        /// Clears the status text, makes this tile current again and forces the normal look, which
        /// also raises IsHoverState.
        /// </summary>
        private void ResetToNormalState()
        {
            CurrentEventModel.FootageInfo = string.Empty;
            CurrentTileVM = this;
            IsNormalState = true;
        }

        private void SendReport(long vsid, SessionContent content)
        {
            // Task.Run keeps the reporter calls from delaying the caller, which moves straight on
            // to StartSession.
            Task.Run(() =>
            {
                // The total count is photos plus clips, so 3 photos and 2 clips report 5. The
                // duration is cast to int, which drops any fractional part.
                Reporter.Instance.CreateMovieReport(CreateFlow.SemiAuto, AutoType.SemiAuto, vsid.ToString(),
                            content.videoSrcPath.Count, content.photoSrcPath.Count,
                            content.photoSrcPath.Count + content.videoSrcPath.Count, (int)content.Duration, "auto", "auto");

                Reporter.Instance.CreateMovieEngageReport(true, false, false, true);
                Reporter.Instance.AddMovieEngageReport(1, 0, 0, 1);
            });
        }

        #endregion
    }

}
