/*
 * Keeps the music report's fields unchanged and only sets screen to summary, after the theme and
 * music constructors have set it to themes and then to music.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ShowSummaryOrEnterTitleReport : SelectOrPreviewMusicReport
    {
        public ShowSummaryOrEnterTitleReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string theme_id, string track_id, string session_id)
            : base(@event, flow, theme, theme_id, track_id, session_id)
        {
            screen = ScreenName.summary.ToString();
        } 
    }
}
