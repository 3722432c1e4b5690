/*
 * Builds a show_alert report for the external media detected alert, recording the
 * DeviceDetectedFlow member name, autoplay_select or autoplay_default, as flow.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ShowDeviceDetectedAlertReport : AloomaReport
    {
        public string type { get; set; }
        public string flow { get; set; }

        public ShowDeviceDetectedAlertReport(DeviceDetectedFlow flow)
        {
            this.flow = flow.ToString();
            this.@event = "show_alert";
            this.type = "external_media_detected";
        }
    }
}
