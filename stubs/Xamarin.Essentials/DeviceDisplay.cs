// Stand-in for Xamarin.Essentials.DeviceDisplay: this machine has no screen to keep awake, the
// requested state is kept.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
