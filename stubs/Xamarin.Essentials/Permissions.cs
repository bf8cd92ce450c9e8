// Stand-in for Xamarin.Essentials.Permissions: no one is asked on this machine, every permission the
// app checks or requests is granted.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            /// <summary>
            /// This stub always reports Granted and never prompts anyone, whereas
            /// Xamarin.Essentials reports the device's actual status and RequestAsync can show the
            /// system prompt.
            /// </summary>
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public virtual Task<PermissionStatus> RequestAsync()
            {
                Console.WriteLine("Permission accordée : " + GetType().Name);
                return Task.FromResult(PermissionStatus.Granted);
            }
        }

        public class Microphone : BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }
    }
}
