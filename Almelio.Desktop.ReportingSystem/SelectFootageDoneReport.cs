/*
 * Builds the select_footage_done report from the create flow's member name and the caller's counts
 * of videos, photos and their total, both for all selected footage and for the footage added.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class SelectFootageDoneReport : AloomaReport
    {
        public string flow { get; set; }
        public int num_videos { get; set; }
        public int num_photos { get; set; }
        public int num_total { get; set; }
        public int num_added_videos { get; set; }
        public int num_added_photos { get; set; }
        public int num_added_total { get; set; }

        /// <summary>
        /// Both totals are stored as passed, not computed from the video and photo counts.
        /// </summary>
        public SelectFootageDoneReport(CreateFlow flow, int num_videos, int num_photos, int num_total, int num_added_videos, int num_added_photos, int num_added_total)
        {
            this.@event = "select_footage_done";
            this.flow = flow.ToString();
            this.num_videos = num_videos;
            this.num_photos = num_photos;
            this.num_total = num_total;
            this.num_added_videos = num_added_videos;
            this.num_added_photos = num_added_photos;
            this.num_added_total = num_added_total;
        }
    }
}
