/*
 * Builds the two import reports; the done report reuses the start report's constructor to fill
 * flow.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ImportMediaStartReport : AloomaReport
    {
        public string flow { get; set; }
        public ImportMediaStartReport(ImportFlow flow)
        {
            this.flow = flow.ToString();
            this.@event ="external_media_import_start";
        }
    }

    public class ImportMediaDoneReport : ImportMediaStartReport
    {
        public int num_photos { get; set; }
        public int num_videos { get; set; }

        public ImportMediaDoneReport(ImportFlow flow, int num_photos, int num_videos):base(flow) 
        {
            this.num_photos = num_photos;
            this.num_videos = num_videos;

            // This must run after the base constructor, which set external_media_import_start.
            // Overwriting it here is what makes the event read done.
            this.@event = "external_media_import_done";
        }
    }
}
