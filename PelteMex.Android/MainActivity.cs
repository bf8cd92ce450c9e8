/*
 * Android entry activity: it starts the platform libraries, registers the Android microphone
 * recorder, lets two pages trigger the activity's back handling, and loads the shared App. It also
 * takes .vconf files from other apps. On a cold launch, OnCreate reads the file before the App is
 * created and hands it to StartIncomingVConf. When the activity is already running, OnNewIntent
 * reads it and hands it to LoadIncomingVConf. Both paths read the whole content as UTF-8 and wait
 * for it on the calling thread.
 */
using System;
using System.Diagnostics;
using System.IO;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.OS;

using System.Threading.Tasks;
using System.Text;

namespace PelteMex.Android
{
    /// <summary>
    /// SingleInstance sends files opened while running to OnNewIntent instead of a new activity,
    /// and the listed configuration changes keep rotation or resizing from rerunning OnCreate.
    /// </summary>
    [Activity(Label = "PelteMex",
              Icon = "@mipmap/ic_launcher",
              Theme = "@style/MainTheme",
              MainLauncher = true,
              LaunchMode = LaunchMode.SingleInstance,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize,
              ScreenOrientation = ScreenOrientation.Portrait)]

	[IntentFilter(new[] { Intent.ActionView, Intent.ActionEdit },
        Categories = new[] { Intent.CategoryDefault },
        DataMimeType = "*/*",
        DataHost = "*",
        DataPathPattern = ".*\\.vconf")]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
			global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
			ZXing.Net.Mobile.Forms.Android.Platform.Init();
			// The shared app gets the microphone through DependencyService, so it is registered before the App exists.
			global::Xamarin.Forms.DependencyService.Register<IAudioStreamRecorder, PelteMex.Droid.Services.AndroidAudioStreamRecorder>();
			// These pages call the delegates to get the same back behaviour as the hardware
			// button.
			PelteMex.Views.NewSitePage.EmulateBackPressed = OnBackPressed;
			PelteMex.Views.SiteDetailPage.EmulateBackPressed = OnBackPressed;
			// A .vconf opened from another app starts the app with it: it is stored before the App reads it.
			if (Intent.ActionView.Equals(Intent.Action) && Intent.Data != null)
				HandleLaunchIntent().Wait();
			LoadApplication(new App());
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			var action = intent.Action;
			var type = intent.Type;
			if (Intent.ActionView.Equals(action))
			{
				// Only view intents that carry both a MIME type and a data URI are read; anything
				// else is ignored.
				if (!string.IsNullOrEmpty(type) && intent.Data != null)
				{
					System.Threading.Tasks.Task.Run(async () => await HandleIntentAction(intent)).Wait();
				}
			}
		}

		// onStart picks StartIncomingVConf for the launch path, before the App exists, and
		// LoadIncomingVConf otherwise.
		async Task<bool> HandleIntentAction(Intent intent, bool onStart = false)
		{
			Stream input = ContentResolver.OpenInputStream(intent.Data);
			byte[] data;
			// The bytes are copied straight from the content stream; disposing the reader at the
			// end of the block closes that stream.
			using (StreamReader sr = new StreamReader(input))
			{
				MemoryStream memoryStream = new MemoryStream();
				input.CopyTo(memoryStream);
				data = memoryStream.ToArray();
			}
			string messageString = Encoding.UTF8.GetString(data);

			if (onStart)
				App.StartIncomingVConf(messageString);
			else
				App.LoadIncomingVConf(messageString);

			return await Task.FromResult(true);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			// Each library gets the result so that its own pending permission request can
			// complete.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

        public void ToggleScreenLock()
		{
			// Each call keeps the display on.
			Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;
		}

		private async Task HandleLaunchIntent()
		{
			await HandleIntentAction(Intent, true);
		}
	}
}
