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
            bool statut = false;

            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                statut = true;
            }

            return statut;
        }

        public static bool CheckWifi()
        {
            bool statut = false;

            if (Xamarin.Essentials.Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
            {
                statut = true;
            }

            return statut;
        }
    }
}
