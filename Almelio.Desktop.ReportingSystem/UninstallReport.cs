/*
 * Defines two reports with no fields of their own, differing only in their event value,
 * uninstall_start or uninstall_complete.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class UninstallStartReport : AloomaReport
    {
        public UninstallStartReport()
        {
            this.@event = "uninstall_start";
        }
    }

    public class UninstallCompleteReport : AloomaReport
    {
        public UninstallCompleteReport()
        {
            this.@event = "uninstall_complete";
        }
    }
}
