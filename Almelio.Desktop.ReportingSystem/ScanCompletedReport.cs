/*
 * Builds the scan_completed report from the scanning type's member name, the screen the caller
 * names and the number of events.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ScanCompletedReport : AloomaReport
    {
        public string type { get; set; }
        public string screen { get; set; }
        public int num_events { get; set; }

        public ScanCompletedReport(ScanningType type, string screen, int num_events)
        {
            this.@event = "scan_completed";
            // The enum member name, not its number, becomes the type value.
            this.type = type.ToString();
            this.screen = screen;
            this.num_events = num_events;
        }
    }
}
