/*
 * Builds the show_item_screen report for one movie and stores vsid as session_id;
 * PressDownloadReport derives from it and changes only the event.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ShowPlayMovieScreenReport : AloomaReport
    {
        public string screen { get; set; }
        public string session_id { get; set; }

        public ShowPlayMovieScreenReport(string vsid)
        {
            this.@event = "show_item_screen";
            this.screen = "item_screen";
            this.session_id = vsid;
        }
    }
}
