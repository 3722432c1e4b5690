using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    /// <summary>
    /// Connectivity state pushed by COM network-list events instead of polling; this object is
    /// itself the sink passed to Advise.
    /// </summary>
    internal class NetworkStatusServiceUpdated : NETWORKLIST.INetworkListManagerEvents
    {
        private int m_cookie;
        private IConnectionPoint m_icp;
        private NETWORKLIST.INetworkListManager m_nlm;

        public NETWORKLIST.INetworkListManager NLM
        {
            get { return m_nlm; }
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        ///     Singleton pattern.
        /// </summary>
        private static NetworkStatusServiceUpdated _instance;

        private static readonly object syncRoot = new object();

        private NetworkStatusChangedHandler NetworkStatusChangedHandler;

        public event NetworkStatusChangedHandler NetworkStatusChanged
        {
            add { NetworkStatusChangedHandler = (NetworkStatusChangedHandler)Delegate.Combine(NetworkStatusChangedHandler, value); }
            remove { NetworkStatusChangedHandler = (NetworkStatusChangedHandler)Delegate.Remove(NetworkStatusChangedHandler, value); }
        }

        private NetworkStatusServiceUpdated()
        {
            m_nlm = new NETWORKLIST.NetworkListManager();

            // Subscribing here means ConnectivityChanged can arrive before any CheckConnection
            // call.
            AdviseforNetworklistManager();
        }

        public static NetworkStatusServiceUpdated Instance
        {
            get
            {
                // If _instance does not exist, instantiate the singleton
                if (_instance == null)
                {
                    // Lock thread for interaction
                    lock (syncRoot)
                    {
                        // If _instance does not exist, instantiate the singleton
                        if (_instance == null)
                        {
                            _instance = new NetworkStatusServiceUpdated();
                        }
                    }
                }

                // Return the _instance of the Singleton
                return _instance;
            }
        }

        public void CheckConnection()
        {
            // Reads the current state directly, so IsConnected is correct without waiting for an
            // event.
            IsConnected = NLM.IsConnectedToInternet;
            // Subscribes only when not subscribed yet (the constructor normally has), so there is
            // one sink and UnAdviseforNetworklistManager releases it.
            if (m_cookie == 0)
                AdviseforNetworklistManager();
        }

        /// <summary>
        /// The checks form one else-if chain, so each change raises the event once: a value with
        /// both IPv4 and IPv6 internet flags raises true through the IPv4 branch only.
        /// </summary>
        public void ConnectivityChanged(NETWORKLIST.NLM_CONNECTIVITY newConnectivity)
        {
            // Disconnected
            if (newConnectivity == NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED)
            {
                IsConnected = false;
                NetworkStatusChangedHandler?.Invoke(this, new NetworkStatusChangedArgs(IsConnected));
            }

            // Connected to the IPv4 Internet
            else if ((newConnectivity & NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) != 0)
            {
                IsConnected = true;
                NetworkStatusChangedHandler?.Invoke(this, new NetworkStatusChangedArgs(IsConnected));
            }

            // Connected to the IPv6 Internet
            else if ((newConnectivity & NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) != 0)
            {
                IsConnected = true;
                NetworkStatusChangedHandler?.Invoke(this, new NetworkStatusChangedArgs(IsConnected));
            }

            // Any other value without an internet flag, such as local-only connectivity, counts
            // as offline.
            else if ((newConnectivity & NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) == 0 &&
                (newConnectivity & NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) == 0)
            {
                IsConnected = false;
                NetworkStatusChangedHandler?.Invoke(this, new NetworkStatusChangedArgs(IsConnected));
            }
        }

        public void AdviseforNetworklistManager()
        {
            // The manager must expose IConnectionPointContainer; the connection point is looked up
            // by the sink interface's GUID.
            var cpc = (IConnectionPointContainer) m_nlm;
            var g = typeof (NETWORKLIST.INetworkListManagerEvents).GUID;
            cpc.FindConnectionPoint(ref g, out m_icp);

            m_icp.Advise(this, out m_cookie);
        }

        public void UnAdviseforNetworklistManager()
        {
            Console.WriteLine("Unsubscribing the INetworkListManagerEvents");
            m_icp.Unadvise(m_cookie);
            m_cookie = 0;
        }
    }
}
