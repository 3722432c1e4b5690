/*
 * Lists the import origins whose names, user or auto, fill the flow field of the import reports.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public enum ImportFlow
    {
        user,
        auto,
    }
}
