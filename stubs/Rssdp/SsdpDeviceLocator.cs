// Small replacement for the Rssdp library (SSDP discovery), written for this program's callers.
// This file holds SsdpDeviceLocator: it sends one SSDP M-SEARCH over UDP to the search endpoint
// and collects the unicast "HTTP/1.1 200 OK" answers until the wait time ends. The endpoint is
// the environment variable SELMENEX_SSDP_ENDPOINT ("host:port", e.g. "127.0.0.1:1900"), or the
// standard 239.255.255.250:1900 when it is unset, or the one given to the constructor.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Rssdp
{
    public sealed class SsdpDeviceLocator : IDisposable
    {
        public const string EndpointVariable = "SELMENEX_SSDP_ENDPOINT";
        public static readonly IPEndPoint StandardEndpoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        private readonly List<UdpClient> activeClients = new List<UdpClient>();
        private volatile bool disposed;

        public SsdpDeviceLocator()
            : this(EndpointFromSetting())
        {
        }

        public SsdpDeviceLocator(IPEndPoint searchEndpoint)
        {
            SearchEndpoint = searchEndpoint ?? throw new ArgumentNullException(nameof(searchEndpoint));
        }

        /// <summary>Where the M-SEARCH requests are sent.</summary>
        public IPEndPoint SearchEndpoint { get; }

        public Task<IEnumerable<DiscoveredSsdpDevice>> SearchAsync(string searchTarget)
        {
            return SearchAsync(searchTarget, TimeSpan.FromSeconds(3));
        }

        public async Task<IEnumerable<DiscoveredSsdpDevice>> SearchAsync(string searchTarget, TimeSpan searchWaitTime)
        {
            if (string.IsNullOrEmpty(searchTarget))
            {
                throw new ArgumentException("A search target is required.", nameof(searchTarget));
            }
            var found = new List<DiscoveredSsdpDevice>();
            var seenUsns = new HashSet<string>(StringComparer.Ordinal);
            var clock = Stopwatch.StartNew();
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                lock (activeClients)
                {
                    if (disposed)
                    {
                        throw new ObjectDisposedException(nameof(SsdpDeviceLocator));
                    }
                    activeClients.Add(client);
                }
                try
                {
                    int mx = Math.Max(1, Math.Min(5, (int)Math.Ceiling(searchWaitTime.TotalSeconds)));
                    string request = "M-SEARCH * HTTP/1.1\r\nHOST: " + SearchEndpoint.Address + ":" + SearchEndpoint.Port
                        + "\r\nMAN: \"ssdp:discover\"\r\nMX: " + mx + "\r\nST: " + searchTarget + "\r\n\r\n";
                    byte[] bytes = Encoding.UTF8.GetBytes(request);
                    await client.SendAsync(bytes, bytes.Length, SearchEndpoint).ConfigureAwait(false);

                    while (!disposed)
                    {
                        TimeSpan remaining = searchWaitTime - clock.Elapsed;
                        if (remaining <= TimeSpan.Zero)
                        {
                            break;
                        }
                        Task<UdpReceiveResult> receive = client.ReceiveAsync();
                        if (await Task.WhenAny(receive, Task.Delay(remaining)).ConfigureAwait(false) != receive)
                        {
                            // The wait is over; the receive fails when the client is closed below.
                            _ = receive.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                            break;
                        }
                        UdpReceiveResult result;
                        try
                        {
                            result = await receive.ConfigureAwait(false);
                        }
                        catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                        {
                            continue; // e.g. an ICMP "port unreachable" reported on the socket, or Dispose
                        }
                        DiscoveredSsdpDevice device = ParseResponse(result.Buffer);
                        if (device != null && seenUsns.Add(device.Usn))
                        {
                            found.Add(device);
                        }
                    }
                }
                finally
                {
                    lock (activeClients)
                    {
                        activeClients.Remove(client);
                    }
                }
            }
            return found;
        }

        public void Dispose()
        {
            lock (activeClients)
            {
                disposed = true;
                foreach (UdpClient client in activeClients)
                {
                    client.Close(); // ends a running search early with what it found so far
                }
                activeClients.Clear();
            }
        }

        private static IPEndPoint EndpointFromSetting()
        {
            string setting = Environment.GetEnvironmentVariable(EndpointVariable);
            if (string.IsNullOrWhiteSpace(setting))
            {
                return StandardEndpoint;
            }
            setting = setting.Trim();
            int colon = setting.LastIndexOf(':');
            if (colon <= 0 || !int.TryParse(setting.Substring(colon + 1), out int port) || port < 1 || port > 65535)
            {
                throw new FormatException(EndpointVariable + " must be \"host:port\", not \"" + setting + "\".");
            }
            string host = setting.Substring(0, colon);
            if (!IPAddress.TryParse(host, out IPAddress address))
            {
                address = Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                    ?? throw new FormatException(EndpointVariable + ": no IPv4 address for host \"" + host + "\".");
            }
            return new IPEndPoint(address, port);
        }

        /// <summary>Reads one reply; null when it is not a 200 OK with a USN and an absolute LOCATION.</summary>
        private static DiscoveredSsdpDevice ParseResponse(byte[] packet)
        {
            string[] lines = Encoding.UTF8.GetString(packet).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            string[] status = lines[0].Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (status.Length < 2 || !status[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) || status[1] != "200")
            {
                return null;
            }
            var device = new DiscoveredSsdpDevice { AsAt = DateTimeOffset.Now };
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    device.ResponseHeaders[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            IDictionary<string, string> headers = device.ResponseHeaders;
            if (!headers.TryGetValue("USN", out string usn) || usn.Length == 0
                || !headers.TryGetValue("LOCATION", out string location)
                || !Uri.TryCreate(location, UriKind.Absolute, out Uri locationUri))
            {
                return null;
            }
            device.Usn = usn;
            device.DescriptionLocation = locationUri;
            device.NotificationType = headers.TryGetValue("ST", out string st) ? st : null;
            if (headers.TryGetValue("CACHE-CONTROL", out string cacheControl))
            {
                foreach (string part in cacheControl.Split(','))
                {
                    string[] pair = part.Split('=');
                    if (pair.Length == 2 && pair[0].Trim().Equals("max-age", StringComparison.OrdinalIgnoreCase)
                        && int.TryParse(pair[1].Trim(), out int seconds) && seconds >= 0)
                    {
                        device.CacheLifetime = TimeSpan.FromSeconds(seconds);
                    }
                }
            }
            return device;
        }
    }
}
