// Stands in for Plugin.Connectivity (Xam.Plugin.Connectivity): the network state of this machine and a real TCP
// connect to test whether a server can be reached.
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        public ConnectivityImplementation()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsAvailable });
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// True while a network interface other than loopback is up.
        /// </summary>
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>
        /// Connects to the host and port of the URI; false if that fails or takes longer than the timeout.
        /// </summary>
        public async Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout)
        {
            using (var client = new TcpClient())
            using (var cancellation = new CancellationTokenSource(timeout))
            {
                try
                {
                    await client.ConnectAsync(uri.Host, uri.Port, cancellation.Token);
                    return true;
                }
                catch (Exception e) when (e is SocketException || e is OperationCanceledException)
                {
                    return false;
                }
            }
        }
    }
}
