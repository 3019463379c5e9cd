/*
 * Returns the first IPv4 address resolved for this host's name and throws
 * InvalidOperationException if none exists.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace QuaraTo.Utils
{
    class LocalMachine
    {
        public static string GetIPAddress()
        {
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
        }
    }
}
