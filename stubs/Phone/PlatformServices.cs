// Stand-in for the Xamarin.Forms platform services of the phone (Device.PlatformServices): main
// thread, timers, the animation ticker, named sizes, and a platform name of its own.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class PlatformServices : IPlatformServices
    {
        public const string Platform = "StandInPhone";

        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        public string RuntimePlatform => Platform;

        /// <summary>
        /// Always Light in this stub, whereas the phone reports the theme chosen in its system
        /// settings.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas on iOS the names of system colors give
        /// those colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            throw new NotSupportedException("Téléphone de substitution : pas de téléchargement de " + uri);

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("Téléphone de substitution : pas de stockage isolé");

        /// <summary>
        /// This only prints the address, whereas on the phone the URI goes to the system, which
        /// opens it in a matching app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Ouverture de " + uri.AbsoluteUri);

        // Repeats on the main thread until the callback returns false, as on the phone.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        // No native control measures the view: its requested size stands for it.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));

        // The ticker of the animations: about 60 signals a second on the main thread while enabled.
        class PhoneTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => MainLoop.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
