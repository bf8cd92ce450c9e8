/*
 * Wraps the Xamarin.Essentials microphone and camera permissions through one generic helper. The
 * helper returns the checked status when it is Granted, and otherwise whatever RequestAsync
 * returns. Until the status becomes Granted, RequestAsync is called again on every call.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace PelteMex.Classes
{
    public static class PermissionsController
    {
        public static async Task<PermissionStatus> GetMicrophoneAsync()
        {
            return await GetPermissionAsync<Permissions.Microphone>();
        }

        public static async Task<PermissionStatus> GetCameraAsync()
        {
            return await GetPermissionAsync<Permissions.Camera>();
        }

        // The user is asked only when the permission is not granted yet.
        private static async Task<PermissionStatus> GetPermissionAsync<T>() where T : Permissions.BasePermission, new()
        {
            var status = await Permissions.CheckStatusAsync<T>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<T>();
            return status;
        }
    }
}
