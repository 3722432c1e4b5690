/*
 * Builds an error report whose event value is error and which carries the caller's type and
 * details strings unchanged.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ErrorReport : AloomaReport
    {
        public string type { get; set; }
        public string details { get; set; }

        public ErrorReport(string type, string details)
        {
            @event = "error";
            this.type = type;
            this.details = details;
        }
    }
}
