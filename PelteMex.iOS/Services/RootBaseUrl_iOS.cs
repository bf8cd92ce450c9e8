using Foundation;

namespace PelteMex.iOS.Services
{
    public partial class RootBaseUrl_iOS : IBaseUrl
    {
        /// <summary>
        /// GetRootUrl runs once at construction and its return value is not kept.
        /// </summary>
        public RootBaseUrl_iOS() => GetRootUrl();

        /// <summary>
        /// Files bundled with the app are read from the app bundle, so relative web paths resolve
        /// against it.
        /// </summary>
        public string GetUrl() => GetRootUrl();

        private string GetRootUrl() => NSBundle.MainBundle.BundlePath;
    }
}
