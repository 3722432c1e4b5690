/*
 * Builds a foreground report with event value foreground, turning the event type and screen enums
 * into their member names, for example normal and my_movies.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ForegroundReport : AloomaReport
    {
        public string type { get; set; }
        public string screen { get; set; }

        public ForegroundReport(ForegroundEventType type, ScreenName screen)
        {
            this.@event = "foreground";
            this.type = type.ToString();
            this.screen = screen.ToString();
        }
    }
}
