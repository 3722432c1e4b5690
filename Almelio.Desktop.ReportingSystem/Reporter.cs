/*
 * One shared instance wraps one AloomaReporter, so the user_hash set through Email and the Token
 * used by engage reports are common to every caller. Each public method picks a report type and
 * its enum values from the arguments, then hands Send a factory. Because the report is built
 * inside Send's try block, a constructor failure is swallowed too.
 */
using System;

namespace Almelio.Desktop.ReportingSystem
{
    /// <summary>
    /// The reporting entry the app and the installer call. Each call builds the report that carries its meaning and
    /// posts it through AloomaReporter's send path without waiting; the engage calls post EngageReport and
    /// EngageAddReport, and calls whose data no report carries post an EventReport named after them. No call throws.
    /// </summary>
    public sealed class Reporter
    {
        /// <summary>
        /// Created eagerly by the static initializer, so every caller shares the same reporter.
        /// </summary>
        private static readonly Reporter instance = new Reporter();
        private readonly AloomaReporter reporter = new AloomaReporter();

        public static Reporter Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The device id that engage reports are filed under.
        /// </summary>
        public string DistinctId { get; set; }

        /// <summary>
        /// The signed-in user; every report after this carries it as user_hash.
        /// </summary>
        public string Email
        {
            // Write-only: it sets user_hash on the shared reporter and cannot be read back.
            set { reporter.user_hash = value; }
        }

        public void AppOpenReport(OpenVia openVia, bool firstRun)
        {
            // firstRun takes priority, so a first start is reported as after_install even when it
            // was opened from a notification.
            var type = firstRun ? ForegroundEventType.after_install
                : openVia == OpenVia.Notification ? ForegroundEventType.movie_ready_notification : ForegroundEventType.normal;
            Send(() => new ForegroundReport(type, ScreenName.background));
        }

        public void ErrorReport(Exception exception)
        {
            // The report carries the full type name and ToString, which includes the message and
            // the stack trace. A null exception throws here and is swallowed by Send.
            Send(() => new ErrorReport(exception.GetType().FullName, exception.ToString()));
        }

        public void MovieNotificationReport(MovieNotificationOperation operation, string type, string vsid)
        {
            // Play becomes a foreground report for the my_movies screen. Created becomes the shown
            // event, and every other operation is sent as Notification_Close.
            if (operation == MovieNotificationOperation.Play)
                Send(() => new ForegroundReport(ForegroundEventType.movie_ready_notification, ScreenName.my_movies));
            else
                SendEvent(operation == MovieNotificationOperation.Created
                    ? MovieNotificationOperation.Movie_ready_Notification_shown.ToString()
                    : MovieNotificationOperation.Notification_Close.ToString());
        }

        public void UserConnectedReport(string email)
        {
            Send(() => new ShowLoginReport(ScreenName.login));
        }

        public void UserCreatedAccountReport(string email)
        {
            Send(() => new ShowSignUpReport(ScreenName.signup));
        }

        public void SignUpLoginEngageReport(string name, string email, string hqUpload, string autoMode, string folders, string launchOnStartup, string created)
        {
            // Token and DistinctId are read when the report is built. DistinctId stays null unless
            // it was set before this call.
            Send(() => new EngageReport { token = reporter.Token, distinct_id = DistinctId, set = new SignUpLoginSet(name, email, hqUpload, autoMode, folders, launchOnStartup, created) });
        }

        public void GoPremiumShownOrPressReport(GoPremiumOperation operation, string type)
        {
            // Shown maps to show_premium_alert, and every other operation maps to
            // press_go_premium.
            var premiumEvent = operation == GoPremiumOperation.Shown ? PremiumEvent.show_premium_alert : PremiumEvent.press_go_premium;
            Send(() => new ShowPremiumAlertReport(type, premiumEvent));
        }

        public void SaveMovieReport(string vsid, bool hasPurchased, bool isPc, string shareTarget, string destination)
        {
            Send(() => new PressDownloadReport(vsid));
        }

        public void PlayMovieScreenReport(string vsid, bool hasPurchased, bool isPc)
        {
            Send(() => new ShowPlayMovieScreenReport(vsid));
        }

        public void SelectFootageOrThemesScreenEnterReport(Screen screen, CreateFlow? flow)
        {
            // Themes gets the themes report, and every other screen gets the footage report.
            if (screen == Screen.Themes)
                Send(() => new ShowThemesMusicReport(ShowThemesMusicEvent.show_themes_screen, ToSessionFlow(flow), ScreenName.themes, null));
            else
                Send(() => new ShowFootageReport(ToSessionFlow(flow)));
        }

        public void EventScreenReport(Screen screen, int numEvents)
        {
            Send(() => new EventsScreenReport(EventsScreenEvent.show_events_screen, numEvents));
        }

        public void EnterMoviesScreenReport()
        {
            Send(() => new ShowScreenReport(ScreenName.my_movies));
        }

        public void SelectFootageDoneReport(CreateFlow flow, int videos, int photos, int total, int addedVideos, int addedPhotos, int addedTotal)
        {
            Send(() => new SelectFootageDoneReport(flow, videos, photos, total, addedVideos, addedPhotos, addedTotal));
        }

        public void CreateMovieReport(CreateFlow? flow, AutoType type, string vsid, int videos, int photos, int total, int duration, string theme, string track)
        {
            Send(() => new CreateMovieReport(flow, type, vsid, videos, photos, total, duration, theme, track));
        }

        public void CreateMovieEngageReport(bool isCreator, bool isCreatorAuto, bool isCreatorManual, bool isCreatorSemiAuto)
        {
            Send(() => new EngageReport { token = reporter.Token, distinct_id = DistinctId, set = new MovieCreateSet(isCreator, isCreatorAuto, isCreatorManual, isCreatorSemiAuto) });
        }

        public void AddMovieEngageReport(int created, int createdAuto, int createdManual, int createdSemiAuto)
        {
            Send(() => new EngageAddReport { token = reporter.Token, distinct_id = DistinctId, add = new Add(created, createdAuto, createdManual, createdSemiAuto) });
        }

        public void SummaryTitleEnteredReport(CreateFlow? flow)
        {
            Send(() => new ShowSummaryOrEnterTitleReport(ThemeMusicSummaryEvents.enter_title, ToSessionFlow(flow), null, null, null, null));
        }

        public void EditEventReport()
        {
            Send(() => new EventsScreenReport(EventsScreenEvent.press_edit_event, 0));
        }

        public void OnboardingReport(OnboardingEvent onboardingEvent)
        {
            // ShowOnboarding reports the footage screen without video, and every other event
            // reports the events screen.
            if (onboardingEvent == OnboardingEvent.ShowOnboarding)
                Send(() => new ShowFootageScreenReport(OnboardingType.without_video));
            else
                Send(() => new ShowScreenReport(ScreenName.events));
        }

        public void InstallReportSelectedFolders(string folders)
        {
            Send(() => new UserParameterModifiedReport(UserParameter.import_folder.ToString(), null, folders));
        }

        /// <summary>
        /// Footage added to the event on screen, or a movie made from it, belongs to the events flow; the rest is a
        /// new creation.
        /// </summary>
        private static SessionFlow ToSessionFlow(CreateFlow? flow)
        {
            // For example, CurrentEvent or SemiAuto gives events, while Manual or a null flow
            // gives create, since a null never equals an enum value here.
            return flow == CreateFlow.CurrentEvent || flow == CreateFlow.SemiAuto ? SessionFlow.events : SessionFlow.create;
        }

        private void SendEvent(string name)
        {
            // The properties are gathered when the report is built. dateTime is local time in
            // round-trip format, which includes the offset.
            Send(() => new EventReport
            {
                @event = name,
                properties = new ReporterProperties
                {
                    language = HelpersForReporter.GetPcLanguage(),
                    dateTime = DateTime.Now.ToString("o"),
                    device_id = HelpersForReporter.GetDeviceId(),
                    app_version = HelpersForReporter.GetAppVersion(),
                    os = "windows",
                    os_version = Environment.OSVersion.VersionString,
                    origin = "windows",
                    log_type = "windows",
                },
            });
        }

        /// <summary>
        /// The send path catches every failure, and so does building the report here, so nothing reaches the caller.
        /// </summary>
        private void Send(Func<IReport> build)
        {
            try
            {
                reporter.SendReport(build());
            }
            catch
            {
            }
        }
    }
}
