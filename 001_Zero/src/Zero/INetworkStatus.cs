/*
 * Reports whether the device is online; platforms without connectivity plugin support count as
 * connected.
 */
using Plugin.Connectivity;

namespace zero
{
    class INetworkStatus
    {
        public INetworkStatus()
        {
        }
        public static bool IsConnected()
        {

            if (!CrossConnectivity.IsSupported)
                return true;
            return CrossConnectivity.Current.IsConnected;
        }

    }
}
