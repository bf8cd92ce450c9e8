// Stand-in for the phone's start of the app (what the Android MainActivity does): platform services,
// the microphone, an optional launch .vconf text, then the App on the main thread, shown and started.
using System;
using PelteMex;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class PhoneHost
    {
        /// <summary>Starts the app as the phone does and returns it once it is shown and started.</summary>
        public static App Start(string vconfText = null)
        {
            MainLoop.EnsureStarted();
            return MainLoop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IAudioStreamRecorder>(new WavMicrophone());
                Alerts.Listen();
                if (vconfText != null)
                    App.StartIncomingVConf(vconfText);
                var app = new App();
                Screen.Show(app);
                app.SendStart();
                return app;
            });
        }

        /// <summary>The app leaves the screen (its page disappears) and its pending alerts are dropped.</summary>
        public static void Stop()
        {
            MainLoop.Invoke(Screen.Hide);
            Alerts.Clear();
        }

        public static void RunOnMainThread(Action action) => MainLoop.Invoke(action);

        public static T RunOnMainThread<T>(Func<T> func) => MainLoop.Invoke(func);
    }
}
