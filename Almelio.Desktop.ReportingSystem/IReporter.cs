/*
 * Declares the reporting contract. IReport exposes only a user_hash, while IReporter also carries
 * a user_hash plus one Send method per reportable action. Each method's parameters mirror the
 * constructor of a report class, such as ImportMediaDoneReport or PlayMovieReport. Enum parameters
 * limit callers to the named enumeration values. String parameters such as theme, vsid and details
 * are stored by those constructors exactly as given.
 */
using System.Threading.Tasks;

namespace Almelio.Desktop.ReportingSystem
{
    /// <summary>
    /// Marker interface grouping the profile property sets; it has no members.
    /// </summary>
    public interface ISet
    {
    }

    public interface IReport
    {
        string user_hash { get; set; }
    }

    public interface IReporter
    {
        string user_hash { get; set; }

        // Install & onboarding 
        Task<bool> SendInstallReport(InstallState operation);
        void SendShowOnboardingReport(OnboardingType type);
        void SendUserParameterModifiedReport(string user_parameter, string old_value, string new_value);
        void SendShowFootageScreenReport(OnboardingType type);

        // All screens General
        void SendShowScreenReport(ScreenName screen);
        void SendShowSignUpReport(ScreenName screen);

        // Login screen
        void SendShowLoginReport(ScreenName screen);

        // Scanning
        void SendScanCompletedReport(ScanningType type, string screen, int num_events);

        // Events Screen
        void SendEventsScreenReport(EventsScreenEvent @event, int num_events);

        // Footage Screen
        void SendShowFootageReport(SessionFlow flow);

        // Themes screen
        void SendShowThemesMusicReport(ShowThemesMusicEvent @event, SessionFlow flow, ScreenName screen, string session_id);

        // Theme selection
        void SendSelectOrPreviewThemeReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string session_id);

        // Music selection
        void SendSelectOrPreviewMusicReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string theme_id, string track_id, string session_id);

        // Show summary
        void SendShowSummaryOrEnterTitleReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string theme_id, string track_id, string session_id);

        // My movie screen events
        void SendShowPlayMovieScreenReport(string vsid);
        /// <summary>
        /// Parameters match PlayMovieReport's constructor: type becomes the member name,
        /// time_viewed_sec stays an int, and vsid is stored as session_id.
        /// </summary>
        void SendPlayMovieReport(PlayType type, int time_viewed_sec, string vsid);
        void SendPressDownloadReport(string vsid);

        /// <summary>
        /// The alert type is a free string while the event is limited to PremiumEvent, matching
        /// ShowPremiumAlertReport's constructor.
        /// </summary>
        void SendShowPremiumAlertReport(string type, PremiumEvent @event);
        
        /// <summary>
        /// Like SendInstallReport, this returns Task&lt;bool&gt;, so a caller can await it and read
        /// a result. The other Send methods return void and give the caller no completion signal.
        /// </summary>
        Task<bool> SendExitReport();
        void SendErrorReport(string type, string details);

        void SendUninstallStartReport();
        void SendUninstallCompleteReport();
        void SendShowDeviceDetectedAlertReport(DeviceDetectedFlow flow);
        void SendPressAlertReport(PressAlertElement element);
        void SendImportMediaStartReport(ImportFlow flow);
        void SendImportMediaDoneReport(ImportFlow flow, int num_photos, int num_videos);
        void SendForegroundReport(ForegroundEventType type, ScreenName screen);
    }
}
