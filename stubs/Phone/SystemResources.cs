// Stand-in for the phone's system resources provider that Xamarin.Forms asks for (Device.Styles):
// the phone adds no system styles.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
