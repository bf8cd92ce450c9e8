using System;
using System.Net.Security;
using ObjCRuntime;
using Security;
using UIKit;
using Xamarin.CommunityToolkit.Initializer;

namespace PelteMex.iOS
{
    public class Application
    {
        // This is the main entry point of the application.
        static void Main(string[] args)
        {
            // if you want to use a different Application Delegate class from "AppDelegate"
            // you can specify it here.
            UIApplication.Main(args, null, typeof(AppDelegate));
        }
    }
}
