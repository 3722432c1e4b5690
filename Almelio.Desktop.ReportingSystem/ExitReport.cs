/*
 * Builds an exit report whose only own content is the event value exit.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ExitReport : AloomaReport
    {
        public ExitReport()
        {
            this.@event = "exit";
        }
    }
}
