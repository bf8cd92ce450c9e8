using System.Net.Security;
using Foundation;
using UIKit;
using Xamarin.Forms.Platform.iOS;
using PelteMex.iOS.Services;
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

        public override bool FinishedLaunching(UIApplication app, NSDictionary options)
        {
            global::Xamarin.Forms.Forms.Init();
            ZXing.Net.Mobile.Forms.iOS.Platform.Init();
            // The shared app gets the microphone through DependencyService, so it is registered before the App exists.
            global::Xamarin.Forms.DependencyService.Register<IAudioStreamRecorder, IOSAudioStreamRecorder>();
            LoadApplication(new App());
            return base.FinishedLaunching(app, options);
        }
    }
}
