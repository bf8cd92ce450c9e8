// Stand-in for Xamarin.Essentials.Connectivity: the state comes from this machine's network interfaces;
// an interface that is up counts as the phone's Wi-Fi.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public static class Connectivity
    {
        // Linux reports the loopback interface, which is up, with the status Unknown.
        static IEnumerable<NetworkInterface> UpInterfaces => NetworkInterface.GetAllNetworkInterfaces()
            .Where(i => i.OperationalStatus == OperationalStatus.Up || i.OperationalStatus == OperationalStatus.Unknown);

        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = UpInterfaces.ToList();
                if (up.Any(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    return NetworkAccess.Internet;
                return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            UpInterfaces.Any() ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];
    }
}
