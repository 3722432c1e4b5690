/*
 * Builds theme preview or selection reports by filling fields inherited from
 * ShowThemesMusicReport. The event is named by the ThemeMusicSummaryEvents member, for example
 * select_theme, and screen is fixed to themes.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class SelectOrPreviewThemeReport : ShowThemesMusicReport
    {
        public string theme { get; set; }

        public SelectOrPreviewThemeReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string session_id)
        {
            this.@event = @event.ToString();
            this.flow = flow.ToString();
            this.screen = ScreenName.themes.ToString();
            this.theme = theme;
            this.session_id = session_id;
        }
    }
}
