/*
 * Finds a local IPv4 address by walking the machine's network interfaces in the order the platform
 * returns them. The first interface that has an IPv4 gateway supplies the answer, which is its
 * first IPv4 unicast address as a string. If no interface has an IPv4 gateway, the method returns
 * null.
 */
using System.Linq;
using System.Net.Sockets;

namespace Zero.Utilities
{
    public static class ZeroNetHelper
    {
        /// <summary>
        /// 获取本地IPv4
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIp4()
        {
            var nices = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach(var nice in nices)
            {
              var proper = nice.GetIPProperties();

              // Only the presence of a gateway matters here; its address serves solely to pick the
              // interface.
              string gip4address = proper
              .GatewayAddresses
              .Where(c=>c.Address.AddressFamily == AddressFamily.InterNetwork)
              .Select(c=>c.Address.MapToIPv4().ToString()).FirstOrDefault();

              if(!string.IsNullOrWhiteSpace(gip4address))
                   {
                          // First() throws if the interface has no IPv4 unicast address.
                          return proper
                          .UnicastAddresses
                          .Where(a=>a.Address.AddressFamily == AddressFamily.InterNetwork)
                          .Select(c=>c.Address.MapToIPv4().ToString()).First();
                      }
              
            }
           return default(string);
        }
    }
}
