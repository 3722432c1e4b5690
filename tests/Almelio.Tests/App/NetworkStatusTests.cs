/*
 * Checks the two connectivity services through their singletons, reaching private members by
 * reflection. The polling service must take a change with no subscribers quietly, and the pushed
 * service must follow the NLM connectivity values it is given. Repeated CheckConnection calls must
 * keep exactly one connection-point sink.
 */
using System.Collections;
using System.Reflection;
using Almelio.Desktop.BackgroundApp.Helpers;
using NETWORKLIST;
using Xunit;

namespace Almelio.Tests.App
{
    public class NetworkStatusTests
    {
        /// <summary>
        /// A change in connectivity with no handler subscribed (the last one has left) is taken in
        /// quietly by both services.
        /// </summary>
        [Fact]
        public void ChangeWithoutHandlersIsTakenQuietly()
        {
            NetworkStatusChangedHandler handler = (s, e) => { };
            NetworkStatusService polling = NetworkStatusService.Instance;
            polling.NetworkStatusChanged += handler;
            // Subscribing and then unsubscribing leaves the event with no handlers at all.
            polling.NetworkStatusChanged -= handler;
            bool connected = polling.IsConnected;
            // Flips the flag by reflection so the check below has a change to report.
            typeof(NetworkStatusService).GetProperty("IsConnected").SetValue(polling, !connected);
            typeof(NetworkStatusService).GetMethod("CheckInternetConnection", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(polling, new object[] { null });
            // The check reads the real state back, restoring the original value without throwing.
            Assert.Equal(connected, polling.IsConnected);

            NetworkStatusServiceUpdated pushed = NetworkStatusServiceUpdated.Instance;
            // Disconnected sets IsConnected false, and IPv4 internet sets it true again.
            pushed.ConnectivityChanged(NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED);
            Assert.False(pushed.IsConnected);
            pushed.ConnectivityChanged(NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET);
            Assert.True(pushed.IsConnected);
        }

        /// <summary>
        /// CheckConnection keeps the one subscription the constructor made, so unsubscribing
        /// releases it; after that CheckConnection subscribes again.
        /// </summary>
        [Fact]
        public void CheckConnectionKeepsOneSubscription()
        {
            NetworkStatusServiceUpdated service = NetworkStatusServiceUpdated.Instance;
            object point = typeof(NetworkStatusServiceUpdated).GetField("m_icp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            // The sink count is read from the private fields m_icp and sinks, so renaming either
            // one breaks this test.
            var sinks = (ICollection)point.GetType().GetField("sinks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(point);

            service.CheckConnection();
            service.CheckConnection();
            // The second call must not add a second sink.
            Assert.Equal(1, sinks.Count);
            service.UnAdviseforNetworklistManager();
            Assert.Equal(0, sinks.Count);
            service.CheckConnection();
            Assert.Equal(1, sinks.Count);
        }
    }
}
