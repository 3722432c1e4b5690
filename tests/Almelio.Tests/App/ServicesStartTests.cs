/*
 * Builds the background app's services by hand, in the order App.Application_Startup uses, then
 * checks two things: that each service is the instance SimpleIoc's default container hands back,
 * and that the updater's first check finishes while no server answers. The settings, the container
 * and AppData are process-wide state. The test therefore resets them before and after, and the
 * AppData collection keeps it from running beside other tests that touch the same folders.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Almelio.Desktop.BackgroundApp;
using Almelio.Desktop.BackgroundApp.Configuration;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApiClient;
using GalaSoft.MvvmLight.Ioc;
using Xunit;

namespace Almelio.Tests.App
{
    [Collection("AppData")]
    public class ServicesStartTests
    {
        /// <summary>
        /// App.Application_Startup's services, created and started in its order with its arguments; the
        /// server address points at a closed port of this machine.
        /// </summary>
        [Fact]
        public void ServicesStartInAppOrder()
        {
            using (var tree = new MediaTree())
            {
                tree.WriteGrabberConfig(tree.Root);
                // Port 0 lets the system pick a free loopback port, and stopping the listener
                // right away leaves that port closed, so every request to ServerUrl is refused at
                // once instead of waiting on a timeout.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Settings.Default.ServerUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Settings.Default.SessionId = string.Empty;
                // Reset drops registrations left by earlier tests, so the Assert.Same checks below
                // can only match instances created here.
                SimpleIoc.Default.Reset();

                var config = new ConfigurationHost();
                IApiClient apiClient = new ApiClient(Settings.Default.ServerUrl);
                var folderWatchdog = new FolderWatchdog(config);
                var eventProcessor = new EventProcessor(folderWatchdog, config);
                var driveWatchdog = new DriveWatchdog(config);
                // The watchdogs start before the event processor that was given the folder
                // watchdog, matching App's order.
                driveWatchdog.Start();
                folderWatchdog.Start();
                eventProcessor.Start();
                var movieService = new MovieService(apiClient);
                var cacheService = new CacheService(apiClient);
                // AppUpdater's timer checks at once; with no server answering, the check clears the upgrade flag.
                // First it deletes an older version's temporary folder, files and all.
                var oldTemp = Path.Combine(TestHome.AppData, "Almelio_Temp");
                Directory.CreateDirectory(oldTemp);
                File.WriteAllText(Path.Combine(oldTemp, "setup.log"), "old");
                Settings.Default.UpgradeRequired = true;
                var appUpdater = new AppUpdater(apiClient);
                var eventModel = new EventModel(driveWatchdog, folderWatchdog, eventProcessor);

                Assert.Same(apiClient, SimpleIoc.Default.GetInstance<IApiClient>());
                Assert.Same(eventProcessor, SimpleIoc.Default.GetInstance<IEventProcessor>());
                Assert.Same(movieService, SimpleIoc.Default.GetInstance<IMovieService>());
                Assert.Same(eventModel, SimpleIoc.Default.GetInstance<EventModel>());
                Assert.Same(appUpdater, SimpleIoc.Default.GetInstance<AppUpdater>());
                // Polls for up to 20 seconds until the updater has cleared the flag and also
                // finished checking, so the folder assertions below do not race the check.
                Assert.True(SpinWait.SpinUntil(() => !Settings.Default.UpgradeRequired && !appUpdater.IsChecking, TimeSpan.FromSeconds(20)));
                Assert.False(Directory.Exists(oldTemp));
                Assert.True(Directory.Exists(Path.Combine(TestHome.AppData, "Almelio", "Cache")));

                // Stops in the order started. Reset then empties the container, and Reload reads
                // back the persisted settings, which discards the unsaved ServerUrl, SessionId and
                // UpgradeRequired values set above.
                driveWatchdog.Stop();
                folderWatchdog.Stop();
                eventProcessor.Stop();
                SimpleIoc.Default.Reset();
                Settings.Default.Reload();
            }
        }
    }
}
