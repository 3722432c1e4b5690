/*
 * Plays one video in a WPF MediaElement, with its own play/pause buttons, a seek slider, a volume
 * slider and mute saved in the application settings, and a full-screen mode that reshapes the
 * MahApps main window. PlayMovie_Loaded wires the handlers and picks up the saved volume.
 * Player_MediaOpened sizes both sliders, applies the volume and starts the timer, whose ticks post
 * the position back to the sliders on the UI thread. A network drop pauses the player and saves
 * its source, position and volume; on reconnect a new MediaElement is built from that saved state.
 * The full-screen and normal layout methods share isFullScreen and the saved panel heights, so
 * they must alternate.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using MahApps.Metro.Controls;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.ReportingSystem;
using NLog;
using Screen = System.Windows.Forms.Screen;
using Stretch = System.Windows.Media.Stretch;
using Timer = System.Timers.Timer;

#endregion
namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for PlayMovie.xaml
    /// </summary>
    public partial class PlayMovie : UserControl
    {
        /// <summary>
        /// One logger shared by every instance of the view.
        /// </summary>
        private static readonly NLog.Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// System.Timers.Timer with a 1 ms interval; Elapsed is raised on a thread-pool thread,
        /// which is why TimerProc hands its work to the dispatcher. It starts on open, play and
        /// reconnect, and stops on pause, seek press, end of media and disconnect.
        /// </summary>
        private readonly Timer timer = new Timer(1.0);
        private readonly Timer bufferingTimer = new Timer(1.0);
        /// <summary>
        /// Natural duration of the opened media, shown in Duration as minutes and seconds.
        /// </summary>
        private TimeSpan time;
        /// <summary>
        /// Flipped only by SetToFullOrNormalScreen; the end-of-media, window-size and player-size
        /// handlers read it.
        /// </summary>
        private bool isFullScreen;
        /// <summary>
        /// Width-to-height ratio of the primary screen, e.g. 1920×1080 gives about 1.78;
        /// MainWindow_SizeChanged compares against it.
        /// </summary>
        private double OrientationIndex;
        /// <summary>
        /// Panel heights saved just before full screen collapses the panels to 0, and restored on
        /// the way back.
        /// </summary>
        private double movieDataPanelHeight;
        private double backCmdPanelHeight;
        /// <summary>
        /// Volume applied when media opens; 0 when the saved settings say muted.
        /// </summary>
        private double playerVolume;
        /// <summary>
        /// Name of the MediaState captured when the seek slider is pressed; the release handler
        /// compares it with "Play".
        /// </summary>
        private string previousMediaState;
        /// <summary>
        /// Shared by the mute toggle and the disconnect snapshot, so whichever ran last decides
        /// what the reconnect branch restores.
        /// </summary>
        private double previousVolumeState;
        /// <summary>
        /// Fixed size of the video in normal layout, used by SetVideoContainerNormalScreen.
        /// </summary>
        private const double playerWidth = 828;
        private const double playerHeight = 481;
        /// <summary>
        /// Source and position saved at a disconnect, so the rebuilt player can resume where it
        /// stopped.
        /// </summary>
        private Uri previousPlayerSource;
        private TimeSpan previousPlayerPosition;
        /// <summary>
        /// Set to the player that a disconnect paused; the reconnect branch only acts while this is
        /// still the current Player.
        /// </summary>
        private MediaElement previousMediaElement;
        /// <summary>
        /// Window state before full screen, restored when leaving it.
        /// </summary>
        private WindowState previousWindowState;
        /// <summary>
        /// Assigned in PlayMovie_Loaded, so it is null until the view has loaded.
        /// </summary>
        private MetroWindow window;
        private readonly Timer downlodingTimer = new Timer(1.0);

        public PlayMovie()
        {
            try
            {
                this.InitializeComponent();

                Loaded += PlayMovie_Loaded;
                Unloaded += PlayMovie_Unloaded;

                // Registers this view as recipient; a canceled delete resumes playback that
                // Delete_PreviewMouseLeftButtonDown paused.
                Messenger.Default.Register<NotificationMessage>(this, nm =>
                    {
                        // Matches on the notification text only, so any NotificationMessage with
                        // the same text triggers a resume.
                        if (nm.Notification ==
                            Helpers.Message.DELETE_VIDEO_CANCELED.Notification)
                            DispatcherHelper.CheckBeginInvokeOnUI(() => PlayMovieAction());
                    });
            }
            catch (Exception ex)
            {
                // The inner exception is preferred for both the log and the error report when one
                // exists.
                string errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                _log.Error("error in PlayMovie constructor: {0}", errorMessage);
                Reporter.Instance.ErrorReport(ex.InnerException != null ? ex.InnerException : ex);
            }
        }

        private void PlayMovie_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the main window is not a MetroWindow, window is null and the SizeChanged
                // subscription throws; the catch then logs it and the later steps do not run.
                window = Application.Current.MainWindow as MetroWindow;
                // Both stay disabled until the media opens: Player_MediaOpened enables the slider
                // and Player_BufferingEnded enables the player.
                Player.IsEnabled = false;
                ProgressAction.IsEnabled = false;
                Player.MediaOpened += Player_MediaOpened;
                timer.Elapsed += timer_Tick;
                Duration.Text = "00:00";
                window.SizeChanged += MainWindow_SizeChanged;
                NetworkStatusServiceUpdated.Instance.NetworkStatusChanged += Instance_NetworkStatusChanged;
                // Muted starts at volume 0 with the mute button dimmed; otherwise the saved volume
                // goes to the slider, which may raise VolumeControl_ValueChanged and save the
                // settings again.
                if (Properties.Settings.Default.PlayerMuted)
                {
                    playerVolume = 0.0;
                    Mute.Opacity = 0.55;
                }
                else
                {
                    playerVolume = Properties.Settings.Default.PlayerVolume;
                    VolumeControl.Value = Properties.Settings.Default.PlayerVolume;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error in PlayMovieLoaded event: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Removes the handlers PlayMovie_Loaded adds, so a reload adds them once and a view that
        /// was left is no longer held by the window or the network service.
        /// </summary>
        private void PlayMovie_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Player.MediaOpened -= Player_MediaOpened;
                timer.Elapsed -= timer_Tick;
                NetworkStatusServiceUpdated.Instance.NetworkStatusChanged -= Instance_NetworkStatusChanged;
                window.SizeChanged -= MainWindow_SizeChanged;
            }
            catch (Exception ex)
            {
                _log.Error("Error in PlayMovieUnloaded event: {0}", ex.Message);
            }
        }

        private void Instance_NetworkStatusChanged(object sender, NetworkStatusChangedArgs e)
        {
            // The status event may arrive off the UI thread; Invoke runs the body on the UI
            // dispatcher and waits for it.
            Application.Current.Dispatcher.Invoke(() =>
                {
                    if (e.isConnection)
                    {
                        // Only a player paused by a disconnect is replaced; it leaves the container,
                        // which closes it.
                        if (previousMediaElement != Player)
                            return;
                        // Removing the element from the container unloads it.
                        VideoContainer.Children.Remove(Player);
                        // Replaces the Player field, so every handler and action that uses Player
                        // afterwards targets the new element. The settings and handlers mirror the
                        // XAML declaration and PlayMovie_Loaded.
                        Player = new MediaElement();
                        VideoContainer.Children.Add(Player);
                        // Row 0 with Z-index 1 places the new element where the old one sat in the
                        // video grid.
                        Grid.SetRow(Player, 0);
                        Panel.SetZIndex(Player, 1);

                        Player.SizeChanged += Player_SizeChanged;
                        Player.BufferingStarted += Player_BufferingStarted;
                        Player.BufferingEnded += Player_BufferingEnded;
                        Player.MouseDown += Player_MouseDown;
                        Player.MediaEnded += Player_MediaEnded;
                        Player.MouseLeftButtonDown += Player_MouseLeftButtonDown;
                        Player.MediaOpened += Player_MediaOpened;

                        // Manual means playback only starts through the explicit Play call below.
                        Player.LoadedBehavior = MediaState.Manual;
                        Player.ScrubbingEnabled = true;
                        Player.Source = previousPlayerSource;
                        Player.Position = previousPlayerPosition;
                        Player.Cursor = Cursors.Hand;
                        VolumeControl.Value = previousVolumeState;
                        Player.Volume = previousVolumeState;
                        // Player_MediaOpened applies playerVolume again once the media opens.
                        playerVolume = previousVolumeState;
                        Player.Play();
                        timer.Start();
                    }
                    else
                    {
                        // Disconnect: pause, stop progress updates, show the loader, and save
                        // source, position and volume for the reconnect branch.
                        Player.Pause();
                        timer.Stop();
                        previousMediaElement = Player;
                        // Stays visible until Player_MediaOpened or Player_BufferingEnded hides
                        // it.
                        Loader.Visibility = Visibility.Visible;
                        previousPlayerSource = Player.Source;
                        previousPlayerPosition = Player.Position;
                        previousVolumeState = Player.Volume;
                    }
                });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Baseline ratio for MainWindow_SizeChanged.
            OrientationIndex = (double)Screen.PrimaryScreen.Bounds.Width / (double)Screen.PrimaryScreen.Bounds.Height;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            TimerProc();
        }

        private void Player_MediaOpened(object sender, RoutedEventArgs e)
        {
            Loader.Visibility = Visibility.Hidden;
            // Both sliders work in milliseconds, e.g. a 2 min 30 s video gives a maximum of
            // 150000; the value is cast to int.
            Progress.Maximum = (int)Player.NaturalDuration.TimeSpan.TotalMilliseconds;
            ProgressAction.IsEnabled = true;
            ProgressAction.Maximum = (int)Player.NaturalDuration.TimeSpan.TotalMilliseconds;
            time = Player.NaturalDuration.TimeSpan;
            Duration.Text = time.ToString(@"mm\:ss");
            // Setting the slider first may raise VolumeControl_ValueChanged, and Player.Volume is
            // then set to the same value.
            VolumeControl.Value = playerVolume;
            Player.Volume = playerVolume;
            timer.Start();
            Player.Play();
        }

        private void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            PreventToDelayInWin7();
            // The MediaState is compared by its enum name, so "Close" means the media is not open
            // yet.
            if (GetMediaState(Player).ToString().Equals("Close"))
            {
                Player.Play();
                PlayButton.Visibility = Visibility.Hidden;
                Player.IsEnabled = true;
            }
        }

        private void TimerProc()
        {
            try
            {
                // BeginInvoke queues the update without waiting, so the timer thread never blocks
                // on the UI.
                Progress.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                       (Action)(() =>
                       {
                           // Position in milliseconds, the same unit as the maximum set in
                           // Player_MediaOpened.
                           Progress.Value = Player.Position.TotalMilliseconds;
                           ProgressAction.Value = Player.Position.TotalMilliseconds;
                       }));
            }
            catch (Exception ex)
            {
                _log.Info("exception in Play Movie view, method TimerProc->" + ex.Message);
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicks while already playing are ignored.
            if (!GetMediaState(Player).ToString().Equals("Play"))
                PlayMovieAction();
        }

        private MediaState GetMediaState(MediaElement myMedia)
        {
            //using reflection to get the media state (which is internal) from the mediaelement
            FieldInfo helperField =
                typeof(MediaElement).GetField("_helper", BindingFlags.NonPublic | BindingFlags.Instance);
            // Relies on WPF's internal field names; if either field is missing, GetField returns
            // null and the next access throws.
            var helperObject = helperField.GetValue(myMedia);
            FieldInfo stateField = helperObject.GetType().GetField("_currentState",
                                                                   BindingFlags.NonPublic | BindingFlags.Instance);
            return (MediaState)stateField.GetValue(helperObject);
        }
        private void Progress_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The state is saved before pausing so the release handler knows whether to resume.
            previousMediaState = GetMediaState(Player).ToString();
            Player.Pause();
            // Stopping the timer keeps ticks from overwriting the slider while it is being
            // dragged.
            timer.Stop();
            ProgressAction.IsMoveToPointEnabled = true;

            //get the position of left button on progress
            Point p = e.GetPosition(ProgressAction);

            // Maps the click's X to time: with width 828, X 414 and a 100000 ms video, the value
            // is 50000.
            ProgressAction.Value = (p.X * Player.NaturalDuration.TimeSpan.TotalMilliseconds) / ProgressAction.Width;

            //update media player position
            int positionMilliseconds = Convert.ToInt32(ProgressAction.Value);
            // The five-argument TimeSpan constructor is days, hours, minutes, seconds,
            // milliseconds, so only the millisecond count is set.
            Player.Position = new TimeSpan(0, 0, 0, 0, positionMilliseconds);

        }

        private void Progress_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Applies the slider's final value, which may have moved while dragging with
                // move-to-point on.
                int positionMilliseconds = Convert.ToInt32(ProgressAction.Value);

                Player.Position = new TimeSpan(0, 0, 0, 0, positionMilliseconds);
                // Null when the press was not on the slider: nothing to resume then.
                if (previousMediaState == "Play")
                    PlayMovieAction();
                previousMediaState = null;

                ProgressAction.IsMoveToPointEnabled = false;
            }
            catch (Exception ex)
            {
                // On any failure the view logs the error and navigates to the movie list through
                // the main view model.
                _log.Error("error in player:{0}, {1}", ex.Message, ex.StackTrace);
                ViewModelLocator.Main.ExecuteMyMoviesCommand();
            }
        }

        private void Player_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinds to the start and shows the play controls; full screen is left so the layout
            // returns to normal.
            timer.Stop();
            Player.Position = new TimeSpan(0, 0, 0, 0);
            PauseMovieAction();
            if (isFullScreen)
            {
                SetToFullOrNormalScreen();
            }
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetMediaState(Player).ToString().Equals("Play"))
                PauseMovieAction();
        }

        private void Container_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering swaps the thin progress bar for the full control bar, and leaving swaps
            // back.
            Action.Visibility = Visibility.Visible;
            Progress.Visibility = Visibility.Hidden;
        }

        private void Container_MouseLeave(object sender, MouseEventArgs e)
        {
            Action.Visibility = Visibility.Hidden;
            Progress.Visibility = Visibility.Visible;
        }

        private void VolumeControl_ValueChanged(object sender,
                                                RoutedPropertyChangedEventArgs<double> e)
        {
            // A value of 0 counts as mute, and PlayerVolume is not overwritten, so Mute_Click can
            // restore the last non-zero level.
            if (VolumeControl.Value == 0)
            {
                Mute.Opacity = 0.55;
                Properties.Settings.Default.PlayerMuted = true;
                Properties.Settings.Default.Save();

                Player.Volume = VolumeControl.Value;
            }
            else
            {
                Mute.Opacity = 1;
                Player.Volume = VolumeControl.Value;
                Properties.Settings.Default.PlayerVolume = VolumeControl.Value;
                Properties.Settings.Default.PlayerMuted = false;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Toggles mute. The volume before muting is kept in the settings
        /// so that unmuting restores it instead of a minimal slider value.
        /// </summary>
        private void Mute_Click(object sender, RoutedEventArgs e)
        {
            // Any volume above 0 means audible, so this branch mutes; otherwise it unmutes to the
            // saved level.
            if (Player.Volume > 0)
            {
                previousVolumeState = Player.Volume;
                Mute.Opacity = 0.55;
                Player.Volume = 0.0;
                VolumeControl.Value = 0.0;
                Properties.Settings.Default.PlayerVolume = previousVolumeState;
                Properties.Settings.Default.PlayerMuted = true;
                Properties.Settings.Default.Save();
            }
            else
            {
                Mute.Opacity = 1;
                Player.Volume = Properties.Settings.Default.PlayerVolume;
                VolumeControl.Value = Properties.Settings.Default.PlayerVolume;
                Properties.Settings.Default.PlayerMuted = false;
                Properties.Settings.Default.Save();
            }
        }

        private void Player_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the video toggles between play and pause.
            if (GetMediaState(Player).ToString().Equals("Play"))
                PauseMovieAction();
            else
                PlayMovieAction();
        }

        private void PlayMovieAction()
        {
            // The render mode is switched before every play and pause.
            PreventToDelayInWin7();
            Player.Play();
            timer.Start();

            // Hides both play buttons, including the large PlayerButton overlay, and shows pause.
            PlayButton.Visibility = Visibility.Hidden;
            PauseButton.Visibility = Visibility.Visible;
            PlayerButton.Visibility = Visibility.Hidden;
        }

        private void PauseMovieAction()
        {
            PreventToDelayInWin7();
            Player.Pause();
            timer.Stop();

            // Mirror of PlayMovieAction: the play buttons come back and pause is hidden.
            PlayButton.Visibility = Visibility.Visible;
            PauseButton.Visibility = Visibility.Hidden;
            PlayerButton.Visibility = Visibility.Visible;
        }

        private void PlayerButton_Click(object sender, RoutedEventArgs e)
        {
            PlayMovieAction();
        }

        private void SetToFullOrNormalScreen()
        {
            // Any player recorded by the disconnect branch has its Source cleared before the
            // layout changes.
            if (previousMediaElement != null)
                previousMediaElement.Source = null;

            if (!isFullScreen)
            {
                // Entering full screen: the saved state lets the else branch put the window back.
                previousWindowState = window.WindowState;
                blurPanel.Visibility = Visibility.Hidden;
                window.IgnoreTaskbarOnMaximize = true;
                // Going through Minimized makes Maximized a real state change even when the window
                // was already maximized, so the new taskbar setting applies.
                window.WindowState = WindowState.Minimized;
                window.WindowState = WindowState.Maximized;
                window.ShowMaxRestoreButton = false;
                window.ShowMinButton = false;
                window.ShowCloseButton = false;
                window.UseNoneWindowStyle = true;
                window.Activate();
                // These save the panel heights before zeroing them; the normal-screen calls in the
                // else branch restore them.
                SetMovieDataPanelFullScreeen();
                SetBackCmdPanelFullScreen();
                SetVideoContainerFullScreen();
                isFullScreen = true;
            }
            else
            {
                window.IgnoreTaskbarOnMaximize = false;
                if (previousWindowState == WindowState.Maximized)
                {
                    // Same detour through Minimized, so restoring Maximized is again a state
                    // change, now with the taskbar respected.
                    window.WindowState = WindowState.Minimized;
                }
                window.WindowState = previousWindowState;
                window.UseNoneWindowStyle = false;
                blurPanel.Visibility = Visibility.Visible;
                window.ShowMaxRestoreButton = true;
                window.ShowMinButton = true;
                window.ShowCloseButton = true;
                window.ShowTitleBar = true;
                SetVideoContainerNormalScreen();
                SetBackCmdPanelNormalScreen();
                SetMovieDataPanelNormalScreeen();
                isFullScreen = false;
            }
        }

        private void FullScreen_Button_Click(object sender, RoutedEventArgs e)
        {
            SetToFullOrNormalScreen();
        }

        private void SetVideoContainerFullScreen()
        {
            // Fills the primary screen: row 0 takes the full screen height, row 1 shrinks to its
            // content, and a -50 top margin lays the controls over the video.
            VideoContainer.Width = Screen.PrimaryScreen.Bounds.Width;
            ContentPanel.Width = Screen.PrimaryScreen.Bounds.Width;
            ContentPanel.Height = Screen.PrimaryScreen.Bounds.Height;
            Player.Stretch = Stretch.Uniform;
            VideoContainer.RowDefinitions[0].Height = new GridLength(Screen.PrimaryScreen.Bounds.Height, GridUnitType.Pixel);
            VideoContainer.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Auto);
            DeletePanel.Visibility = Visibility.Hidden;
            Thickness MarginVideo = VideoContainer.Margin;
            MarginVideo.Top = 0.0;
            VideoContainer.Margin = MarginVideo;
            Thickness MarginAction = Action.Margin;
            MarginAction.Top = -50.0;
            Action.Margin = MarginAction;
            Progress.Margin = MarginAction;
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double currentOrientation =
                (double)Screen.PrimaryScreen.Bounds.Width / (double)Screen.PrimaryScreen.Bounds.Height;
            // Only a change of ratio, e.g. 1920×1080 rotated to 1080×1920 (about 1.78 to 0.5625),
            // triggers a re-layout, and only in full screen.
            if (currentOrientation != OrientationIndex)
            {
                if (isFullScreen)
                {
                    SetVideoContainerFullScreen();
                }
                OrientationIndex = currentOrientation;
            }
        }

        private void SetVideoContainerNormalScreen()
        {
            // Normal layout: 828×481 video, a 40 px control row and a 610 px content panel.
            VideoContainer.Width = playerWidth;
            ContentPanel.Width = playerWidth;
            ContentPanel.Height = 610;
            VideoContainer.RowDefinitions[0].Height = new GridLength(playerHeight, GridUnitType.Pixel);
            VideoContainer.RowDefinitions[1].Height = new GridLength(40, GridUnitType.Pixel);
            DeletePanel.Visibility = Visibility.Visible;
            Thickness MarginVideo = VideoContainer.Margin;
            MarginVideo.Top = 20.0;
            VideoContainer.Margin = MarginVideo;
            Thickness MarginAction = Action.Margin;
            MarginAction.Top = 0.0;
            Action.Margin = MarginAction;
            Progress.Margin = MarginAction;
        }

        private void SetMovieDataPanelFullScreeen()
        {
            // The height is saved before it is zeroed; running this twice in a row would save 0,
            // so it must alternate with the restore.
            movieDataPanelHeight = MovieDataPanel.Height;
            MovieDataPanel.Height = 0;
        }

        private void SetMovieDataPanelNormalScreeen()
        {
            MovieDataPanel.Height = movieDataPanelHeight;
        }

        private void SetBackCmdPanelFullScreen()
        {
            backCmdPanelHeight = BackCMDPanel.Height;
            BackCMDPanel.Height = 0;
        }

        private void SetBackCmdPanelNormalScreen()
        {
            BackCMDPanel.Height = backCmdPanelHeight;
        }

        private void Player_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Background = Brushes.Black;
            // In normal layout a frame wider than tall is filled exactly; otherwise the aspect
            // ratio is kept.
            if (Player.ActualHeight < Player.ActualWidth && !isFullScreen)
            {
                Player.Stretch = Stretch.Fill;
            }
            else
            {
                Player.Stretch = Stretch.Uniform;
            }
        }

        private void Delete_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pauses while the delete prompt is open; the constructor's message handler resumes on
            // cancel.
            PauseMovieAction();
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            // Stops, drops the source and closes the media so the file is released when leaving
            // the view.
            Player.Stop();
            Player.ClearValue(MediaElement.SourceProperty);
            Player.Close();
        }

        /// <summary>
        ///  switch the window to software rendering to avoid playback delays on Windows 7
        /// </summary>
        private void PreventToDelayInWin7()
        {
            // FromVisual gives null until the control is in a window; then nothing changes.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                HwndTarget target = source.CompositionTarget;
                target.RenderMode = RenderMode.SoftwareOnly;
            }
        }

        private void Player_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left double-click also reaches Player_MouseLeftButtonDown on each press, which
            // toggles play.
            if (e.ClickCount == 2)
            {
                SetToFullOrNormalScreen();
            }
        }

        //Player buffering    

        private void Player_BufferingStarted(object sender, RoutedEventArgs e)
        {
            // The player is disabled while buffering and re-enabled when buffering ends, with the
            // loader shown in between.
            Player.IsEnabled = false;
            Loader.Visibility = Visibility.Visible;
        }

        private void Player_BufferingEnded(object sender, RoutedEventArgs e)
        {
            Player.IsEnabled = true;
            Loader.Visibility = Visibility.Hidden;
        }
    }
}
