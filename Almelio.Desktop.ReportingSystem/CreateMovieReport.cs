/*
 * A report with the event name create_movie that carries the counts, length, theme and track of a
 * created movie.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class CreateMovieReport : AloomaReport
    {
        public string flow { get; set; }
        public string type { get; set; }
        public string session_id { get; set; }
        public int num_videos { get; set; }
        public int num_photos { get; set; }
        public int num_total { get; set; }
        public int duration { get; set; }
        public string theme { get; set; }
        public string track { get; set; }

        public CreateMovieReport(CreateFlow? flow, AutoType type, string vsid, int num_videos, int num_photos, int num_total, int duration, string theme, string track)
        {
            this.@event = "create_movie";
            // Both enums are stored by name. A flow with no value does not throw here, because
            // ToString on an empty nullable is allowed.
            this.flow = flow.ToString();
            this.type = type.ToString();
            this.session_id = vsid;
            this.num_videos = num_videos;
            this.num_photos = num_photos;
            this.num_total = num_total;
            this.duration = duration;
            this.theme = theme;
            this.track = track;
        }
    }
}
