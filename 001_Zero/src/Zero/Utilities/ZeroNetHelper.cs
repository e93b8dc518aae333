using System.Linq;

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

              string gip4address = proper
              .GatewayAddresses
              .Where(c=>!c.Address.IsIPv6LinkLocal)
              .Select(c=>c.Address.MapToIPv4().ToString()).FirstOrDefault();

              if(!string.IsNullOrWhiteSpace(gip4address))
                   {
                          // First() throws if the interface has no non-link-local unicast address.
                          return proper
                          .UnicastAddresses
                          .Where(a=>!a.Address.IsIPv6LinkLocal)
                          .Select(c=>c.Address.MapToIPv4().ToString()).First();
                      }
              
            }
           return default(string);
        }
    }
}
