/*
 * Listens for drive connections from the injected IDriveWatchdog. The constructor subscribes to
 * DriveConnected, and each event is passed unchanged to Start, which reads the directories at the
 * drive's root path.
 */
using System.IO;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Services.MonitoringSystems
{
    class DeviceService : IDeviceService
    {
        private readonly IDriveWatchdog _driveWatchdog;
        readonly Logger _log = LogManager.GetCurrentClassLogger();
        
        public DeviceService(IDriveWatchdog driveWatchDog)
        {
            _driveWatchdog = driveWatchDog;
            _driveWatchdog.DriveConnected += DriveWatchdog_DriveConnected;
        }

        private void DriveWatchdog_DriveConnected(object sender, DriveEventArgs e)
        {
            Start(sender, e);
        }

        public void Start(object sender, DriveEventArgs e)
        {
            Directory.GetDirectories(e.DriveLetter);
        }
        

        public void Stop()
        {

        }
    }
}
