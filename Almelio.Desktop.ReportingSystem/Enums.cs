/*
 * Defines the enumerations that supply the string values of reporting fields. The report
 * constructors (ForegroundReport, PlayMovieReport, PressAlertReport and others) call ToString on
 * them, and several IReporter signatures take them as parameters. ToString on an enum returns the
 * member's name, so each spelling and casing here is the exact text that reaches a report.
 * Renaming a member therefore changes the reported value. Several enums, such as CreateFlow and
 * AutoType, mix snake_case and PascalCase members, and each name is reported as written.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public enum InstallOperation
    {
        PC_Install_Start,
        PC_Install_Complete,     
    }

    public enum InstallState
    {
        install_start,
        install_complete,
    }

    public enum UninstallOperation
    {
        PC_Uninstall_Start,
        PC_Uninstall_Complete,
    }

    public enum OnboardingEvent
    {
        Onboarding_Start,
        Onboarding_Done,
        ShowOnboarding,
        ViewExperience,

    }

    public enum OnboardingType
    {
        with_video,
        without_video,
    }
    public enum ScanningType
    {
        quik,
        full,
    }

    public enum CreateFlow
    {
        manual,
        automatic,
        semi_auto,
        semi_auto_edit,
        CreateFromMainWindow,
        NewEvent,
        CurrentEvent,
        SemiAuto,
        Auto,
    }

    /// <summary>
    /// SelectOrPreviewThemeReport and its subclasses put the member name directly into the event
    /// field, so these names are the event names as sent.
    /// </summary>
    public enum ThemeMusicSummaryEvents
    {
        show_theme_preview_screen,
        select_theme,
        preview_music,
        select_music,
        show_summary_screen,
        enter_title,
    }

    public enum ShowThemesMusicEvent
    {
        show_themes_screen,
        show_music_screen,
    }

    public enum OpenVia
    {
        Normal,
        Notification,
        Installer,
    }


    /// <summary>
    /// PlayMovieReport stores the chosen member's name in its type field, so PlayType.play_done is
    /// reported as play_done.
    /// </summary>
    public enum PlayType
    {
        play_request,
        play_start,
        play_done,
        play_stopped,
    }

    public enum MovieNotificationOperation
    {
        Movie_ready_Notification_shown,
        Notification_Close,
        Notification_Press,
        Created,
        Close,
        Play,
    }

    public enum GoPremiumOperation
    {
        Go_Premium_Message_shown,
        Go_Premium_Press,
        Shown,
        Pressed,
        GoPremiumClick,
    }

    public enum ThemeOperation
    {
        Theme_preview,
        Theme_select,
    }

    public enum TrackOperation
    {
        Music_preview,
        Music_select,
    }

    public enum ExitFlow 
    {
        tray_menu,
        settings, 
    }

    public enum EventsScreenEvent 
    {
        show_events_screen,
        press_create_event, 
        press_edit_event,
    }

    /// <summary>
    /// Its name fills the flow field of the theme, music and summary reports.
    /// </summary>
    public enum SessionFlow
    {
        events, 
        create,
    }

    public enum ViewFlow
    {
        my_movies,
        movie_ready_notification,
    }

    /// <summary>
    /// ShowPremiumAlertReport uses the member name as its event value.
    /// </summary>
    public enum PremiumEvent
    {
        show_premium_alert,
        press_go_premium,
    }

    /// <summary>
    /// ShowDeviceDetectedAlertReport reports this name in its flow field.
    /// </summary>
    public enum DeviceDetectedFlow
    {
        autoplay_select,
        autoplay_default,
    }

    /// <summary>
    /// PressAlertReport reports the chosen answer's name in element, under the fixed type
    /// external_media_detected.
    /// </summary>
    public enum PressAlertElement 
    {
        yes,
        no,
        always,
    }

    /// <summary>
    /// Passed to ForegroundReport, which stores the member name, for example external_media_auto,
    /// in its type field.
    /// </summary>
    public enum ForegroundEventType
    {
        after_install,
        external_media_auto,
        external_media_user,
        ironsource,
        movie_ready_notification,
        normal,
    }

    /// <summary>
    /// ForegroundReport writes these names into its screen field. The theme, music and summary
    /// reports fix their screen to themes, music and summary from this enum.
    /// </summary>
    public enum ScreenName
    {
        signup,
        login,
        events,
        footage,
        themes,
        music,
        summary,
        my_movies,
        background,
        setting_sreen,

    }

    public enum UserParameter
    {
        video_quality,
        launch_on_startup,
        show_hidden_events,
        import_folder,
        auto_import,
        delete_files_after_import,
        automatically_create_movies,
        media_folder,
    }

    public enum AutoType
    {
        manual,
        automatic,
        semi_auto,
        suggested,
        Semi,
        OnlyAuto,
        SemiAuto,
    }
}
