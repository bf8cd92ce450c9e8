using PelteMex.Services.WebsocketService.Services;

namespace PelteMex.iOS.Services
{
    public partial class RootBaseUrl_iOS : IBaseUrl
    {
        /// <summary>
        /// GetRootUrl runs once at construction and its return value is not kept.
        /// </summary>
        public RootBaseUrl_iOS() => GetRootUrl();
    }
}
