/*
 * Supplies the shared app's base URL, the Android asset folder, through DependencyService.
 */
using Android.Content;

using PelteMex.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(RootBaseUrl_Android))]
namespace PelteMex.Droid.Services
{
	public class RootBaseUrl_Android : IBaseUrl
	{
		public string GetUrl() => "file:///android_asset/";
	}
}
