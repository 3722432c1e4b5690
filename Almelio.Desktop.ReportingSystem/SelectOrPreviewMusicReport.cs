/*
 * Extends the theme report with track and theme ids. The base constructor first sets screen to
 * themes, and this constructor then replaces it with music.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class SelectOrPreviewMusicReport : SelectOrPreviewThemeReport
    {
        public string track_id { get; set; }
        public string theme_id { get; set; }
        public SelectOrPreviewMusicReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string theme_id, string track_id, string session_id)
            : base(@event, flow, theme, session_id)
        {
            this.track_id = track_id;
            this.theme_id = theme_id;
            screen = ScreenName.music.ToString();
        }

    }
}
