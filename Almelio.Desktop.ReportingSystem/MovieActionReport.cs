/*
 * Builds play and download reports for a single movie, both tagged with screen item_screen and
 * keyed by the caller's vsid stored as session_id.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class PlayMovieReport : AloomaReport
    {
        public string type { get; set; }
        public int time_viewed_sec { get; set; }
        public string screen { get; set; }
        public string session_id { get; set; }

        public PlayMovieReport(PlayType type, int time_viewed_sec, string vsid)
        {
            this.@event = "play";
            this.screen = "item_screen";
            this.session_id = vsid;
            this.time_viewed_sec = time_viewed_sec;

            this.type = type.ToString();
        }
    }

    /// <summary>
    /// Inherits screen item_screen and session_id from ShowPlayMovieScreenReport, then replaces its
    /// show_item_screen event with press_download.
    /// </summary>
    public class PressDownloadReport : ShowPlayMovieScreenReport
    {
        public PressDownloadReport(string vsid)
            : base(vsid)
        {
            this.@event = "press_download";
        }
    }
}
