/*
 * Wraps Xamarin.Essentials connectivity: CheckNetwork is true only with full Internet access, and
 * CheckWifi is true whenever a Wi-Fi profile exists, even without Internet.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelteMex.Classes
{
    public static class NetworkTools
    {
        public static bool CheckNetwork()
        {
            return Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        public static bool CheckWifi()
        {
            return Xamarin.Essentials.Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
        }
    }
}
