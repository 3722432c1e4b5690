/*
 * Tracks whether the machine has a usable network connection by polling every ten seconds and
 * raising NetworkStatusChanged when the answer flips. The lazily created single instance takes a
 * first reading in its constructor, then starts a timer whose callback reads the interfaces again
 * and compares the result with IsConnected. Subscribers are kept in a private delegate that the
 * callback invokes with the new state.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;

namespace Almelio.Desktop.BackgroundApp.Helpers {
    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);

    public class NetworkStatusChangedArgs
    {
		public bool isConnection { get; set; }
        public NetworkStatusChangedArgs(bool isConnected){
            isConnection = isConnected;
        }
    }

    internal class NetworkStatusService
    {
        /// <summary>
        /// Timer period in milliseconds: 10000 ms gives one check every ten seconds.
        /// </summary>
        private const int NETWORK_STATUS_INTERVAL = 10000;

        TimerCallback TimerDelegate;
        #region singelton implementation
        static NetworkStatusService instance;
        
        public bool IsConnected { get; private set; }
        private NetworkStatusChangedHandler NetworkStatusChangedHandler;
        
        /// <summary>
        /// Held in a field so the timer stays referenced, and keeps firing, for as long as the
        /// static instance lives.
        /// </summary>
        Timer timer;
        static object syncRoot = new object();
        NetworkStatusService()
        {
            // The first reading is stored before the timer starts, so the immediate first tick
            // (due time 0) raises the event only if the state has already changed.
            IsConnected = IsAvailableNetworkActive();
            TimerDelegate = new TimerCallback(CheckInternetConnection);
            timer = new Timer(TimerDelegate, null, 0, NETWORK_STATUS_INTERVAL);
        }

        public event NetworkStatusChangedHandler NetworkStatusChanged
        {
            add { NetworkStatusChangedHandler = (NetworkStatusChangedHandler)Delegate.Combine(NetworkStatusChangedHandler, value); }
            remove { NetworkStatusChangedHandler = (NetworkStatusChangedHandler)Delegate.Remove(NetworkStatusChangedHandler, value); }
        }
        
        /// <summary>
        /// Singleton pattern.
        /// </summary>
        public static NetworkStatusService Instance
        {
            get
            {
                // If _instance does not exist, instantiate the singleton
                if (instance == null)
                {
                    // Lock thread for interaction
                    lock (syncRoot)
                    {
                        // If _instance does not exist, instantiate the singleton
                        if (instance == null)
                        {
                            instance = new NetworkStatusService();
                        }
                    }
                }

                // Return the _instance of the Singleton
                return instance;
            }
        }
        #endregion singelton implementation

        private void CheckInternetConnection(object state)
        {
            // Nothing happens when the reading matches the stored value, so subscribers hear only
            // about transitions, not about every tick.
            if (IsConnected != IsAvailableNetworkActive())
            {
                IsConnected = IsAvailableNetworkActive();
                // Raised on the timer's thread-pool thread, so handlers that touch the UI must
                // marshal to it themselves. With no handler subscribed nothing is raised.
                NetworkStatusChangedHandler?.Invoke(this, new NetworkStatusChangedArgs(IsConnected));
            }
        }

        private bool IsAvailableNetworkActive()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                // Counts as connected only if some interface that is up, and is neither tunnel nor
                // loopback, has both received and sent IPv4 bytes; for example, an up Ethernet
                // adapter with 0 bytes sent does not count.
                return interfaces
                    .Where(face => face.OperationalStatus == OperationalStatus.Up)
                    .Where(face => face.NetworkInterfaceType != NetworkInterfaceType.Tunnel && face.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(face => face.GetIPv4Statistics())
                    .Any(statistics => statistics.BytesReceived > 0 && statistics.BytesSent > 0);
            }
            return false;
        }

    }

}
