namespace Almelio.Desktop.ReportingSystem
{
    public class ShowThemesMusicReport : AloomaReport
    {
        public string flow { get; set; }
        public string screen { get; set; }
        public string session_id { get; set; }

        /// <summary>
        /// For the theme, music and summary reports, which set every field themselves.
        /// </summary>
        public ShowThemesMusicReport()
        {
        }

        public ShowThemesMusicReport(ShowThemesMusicEvent @event, SessionFlow flow, ScreenName screen, string session_id)
        {
            this.@event = @event.ToString();
            this.flow = flow.ToString();
            this.screen = screen.ToString();
            this.session_id = session_id;
        }
    }
}
