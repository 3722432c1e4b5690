namespace Almelio.Desktop.ReportingSystem
{
    public class InstalltReport : AloomaReport
    {
        /// <summary>
        /// The InstallState member names are the event names, install_start and install_complete.
        /// </summary>
        public InstalltReport(InstallState operation)
        {
            this.@event = operation.ToString();
        }
    }
}
