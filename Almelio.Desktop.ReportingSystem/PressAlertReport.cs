/*
 * Builds a press_alert report for the external media detected alert, recording the pressed answer
 * as its member name, such as always.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class PressAlertReport : AloomaReport
    {
        public string type { get; set; }
        public string element { get; set; }

        public PressAlertReport(PressAlertElement element)
        {
            this.@event = "press_alert";
            this.type = "external_media_detected";
            this.element = element.ToString();
        }
    }
}
