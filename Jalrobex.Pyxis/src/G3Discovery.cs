using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvvoMex.Utilities;
using Jalrobex.Interfaces;
using Jalrobex.Pyxis;

namespace Pyxis.DeviceManager
{
    /// <summary>
    /// Finds Pyxis G3s on the network: each answers a UDP request.
    /// </summary>
    public static class G3Discovery
    {
        public static List<IPAddress> FoundPyxisG3s { get; private set; } = new List<IPAddress>();

        /// <summary>
        /// The first use of the class searches, so the G3s are listed without a Refresh. A search that fails
        /// leaves the list empty.
        /// </summary>
        static G3Discovery()
        {
            try
            {
                Search();
            }
            catch (Exception ex)
            {
                LogProvider.Log.LogMessage(ex);
            }
        }

        /// <summary>
        /// Sends the request and gathers the answers that come within half a second. The request goes to
        /// the address in the PYXIS_DISCOVERY_ADDRESS setting, else to the local network's broadcast address.
        /// </summary>
        public static void Search()
        {
            var address = IPAddress.Parse(Environment.GetEnvironmentVariable("PYXIS_DISCOVERY_ADDRESS") ?? "255.255.255.255");
            var found = new List<IPAddress>();
            using (var udp = new UdpClient { EnableBroadcast = true })
            {
                udp.Client.ReceiveTimeout = 500;
                var request = Encoding.ASCII.GetBytes(Protocol.DiscoveryRequest);
                udp.Send(request, request.Length, new IPEndPoint(address, Protocol.DiscoveryPort));
                try
                {
                    while (true)
                    {
                        var sender = new IPEndPoint(IPAddress.Any, 0);
                        string answer = Encoding.ASCII.GetString(udp.Receive(ref sender)).Trim();
                        if (answer == Protocol.Model + ": " + PyxisModels.PyxisG3 && !found.Contains(sender.Address))
                            found.Add(sender.Address);
                    }
                }
                catch (SocketException)
                {
                    // No more answers within the window.
                }
            }
            FoundPyxisG3s = found;
        }
    }
}
