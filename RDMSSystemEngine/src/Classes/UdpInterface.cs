using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RDMSSystemEngine.Classes
{
    /// <summary>
    /// The addresses of this machine that the audit rows record.
    /// </summary>
    public static class UdpInterface
    {
        /// <summary>
        /// This machine's IPv4 addresses; empty when they cannot be read.
        /// </summary>
        public static List<string> GetHostIp()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => a.Address.ToString())
                    .Distinct()
                    .ToList();
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// The first address of this machine that is neither private nor loopback, else empty.
        /// </summary>
        public static string PublicIPAddressAsString()
        {
            foreach (var ip in GetHostIp())
            {
                var b = IPAddress.Parse(ip).GetAddressBytes();
                bool isPrivate = b[0] == 10 || b[0] == 127 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
                    || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
                if (!isPrivate)
                    return ip;
            }
            return string.Empty;
        }
    }
}
