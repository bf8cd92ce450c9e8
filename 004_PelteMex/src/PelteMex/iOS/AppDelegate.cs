using System.Net.Security;
using Foundation;
using UIKit;
using Xamarin.Forms.Platform.iOS;
using PelteMex.iOS.Services;
using PelteMex.Services.WebsocketService.Services;
using PelteMex.Services.WebsocketService.Responses;
using PelteMex.Services.WebsocketService.Notifications;
using CoreFoundation;
using AVFoundation;
using CoreMedia;

namespace PelteMex.iOS
{
    // The UIApplicationDelegate for the application. This class is responsible for launching the
    // User Interface of the application, as well as listening

    [Register("AppDelegate")]
    public class AppDelegate : Xamarin.Forms.Platform.iOS.FormsApplicationDelegate
    {
        /// <summary>
        /// The Register name is how the Objective-C runtime refers to this class; UIKit creates it
        /// through this parameterless constructor.
        /// </summary>
        public AppDelegate()
        {
        }
    }
}
