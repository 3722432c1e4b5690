/*
 * Gives access to the media monitor and events configuration objects.
 */
namespace Almelio.Desktop.BackgroundApp.Configuration
{
    public interface IConfigurationHost
    {
        MediaMonitorConfig MonitorConfig { get; }
        EventsConfig EventsParams { get; }
    }
}
