// Test harness: each test gets a fresh app on the stand-in phone, with its own data folder, and leaves
// no state to the next test. Tests run one at a time (the app has static state).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using PelteMex;
using PelteMex.Models;
using PelteMex.Views;
using Phone;
using VocalDirect;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly, DisableTestParallelization = true)]

namespace PelteMex.Tests
{
    public abstract class AppTest : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly TextWriter logWriter;
        readonly TextWriter consoleOut = Console.Out;
        readonly List<VocalDirectServer> servers = new List<VocalDirectServer>();

        /// <summary>The app's data folder (LocalApplicationData): sites.conf, computer.conf, preferences.</summary>
        protected string DataFolder { get; }

        protected App App { get; private set; }

        protected AppShell CurrentShell => OnMain(() => (AppShell)Application.Current.MainPage);

        /// <summary>The page on the phone's screen.</summary>
        protected Page CurrentPage => Screen.Shown;

        /// <summary>What the app wrote on the console since the test began.</summary>
        protected string Log { get { lock (logWriter) return log.ToString(); } }

        protected AppTest()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "peltemex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            // The synchronized writer locks itself while writing: Log reads under the same lock.
            logWriter = TextWriter.Synchronized(log);
            Console.SetOut(logWriter);
        }

        /// <summary>Writes sites.conf as DataController does, before the app starts.</summary>
        protected void SaveSites(params Site[] sites) =>
            File.WriteAllText(Path.Combine(DataFolder, "sites.conf"), JsonConvert.SerializeObject(sites.ToList()));

        /// <summary>Writes computer.conf (the saved workstation) as DataController does.</summary>
        protected void SaveComputer(Computer computer) =>
            File.WriteAllText(Path.Combine(DataFolder, "computer.conf"), JsonConvert.SerializeObject(computer));

        /// <summary>The stand-in workstation(s) and their proxy on free ports of 127.0.0.1, stopped after the test.</summary>
        protected VocalDirectServer StartVocalDirect(params Workstation[] workstations)
        {
            var server = new VocalDirectServer(0, 0, 0, workstations);
            server.Start();
            servers.Add(server);
            return server;
        }

        /// <summary>An active site whose addresses and ports point at the stand-in workstation's proxy.</summary>
        protected static Site SiteOf(VocalDirectServer server, string name, string login) => new Site
        {
            Id = name, Name = name, Login = login, URL = "127.0.0.1", IsActive = true,
            ServerPort = server.ProxyPort, CommandPort = server.CommandPort, AudioPort = server.AudioPort,
            CanEditName = true, CanEditProperties = true, ShowProperties = true
        };

        /// <summary>A port of 127.0.0.1 where nothing listens.</summary>
        protected static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts the app as the phone does (optionally launched with a .vconf text).</summary>
        protected App Start(string vconfText = null) => App = PhoneHost.Start(vconfText);

        /// <summary>Closes the app and starts it again on the same saved files.</summary>
        protected App Restart()
        {
            StopApp();
            return Start();
        }

        protected static void OnMain(Action action) => PhoneHost.RunOnMainThread(action);

        protected static T OnMain<T>(Func<T> func) => PhoneHost.RunOnMainThread(func);

        /// <summary>Waits until the condition, checked on the main thread, holds; fails after the timeout.</summary>
        protected void WaitUntil(Func<bool> condition, string what, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!OnMain(condition))
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(seconds))
                    Assert.Fail("Timeout: " + what + "\n--- log ---\n" + Tail(Log));
                Thread.Sleep(50);
            }
        }

        /// <summary>The oldest alert the app shows and that is not answered yet (waits for one).</summary>
        protected AlertArguments WaitForAlert(int seconds = 10)
        {
            WaitUntil(() => Alerts.Pending.Length > 0, "an alert", seconds);
            return Alerts.Pending[0];
        }

        protected static void Answer(AlertArguments alert, bool accept) => Alerts.Answer(alert, accept);

        /// <summary>The flyout's entries, as the flyout lists them.</summary>
        protected List<Element> FlyoutEntries() =>
            OnMain(() => ((IShellController)CurrentShell).GenerateFlyoutGrouping().SelectMany(group => group).ToList());

        protected static string EntryText(Element entry) => (entry as BaseShellItem)?.Title ?? (entry as MenuItem)?.Text;

        protected void OpenFlyout() => OnMain(() => CurrentShell.FlyoutIsPresented = true);

        /// <summary>Opens the flyout and taps the entry with this text.</summary>
        protected void TapFlyout(string text)
        {
            OpenFlyout();
            var entry = FlyoutEntries().First(e => EntryText(e) == text);
            OnMain(() => ((IShellController)CurrentShell).OnFlyoutItemSelected(entry));
        }

        /// <summary>The element and all below it (a page's or the flyout footer's views).</summary>
        protected static IEnumerable<Element> Descendants(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Descendants));

        /// <summary>Taps a Button or an ImageButton.</summary>
        protected static void Tap(Element button) => OnMain(() => ((IButtonController)button).SendClicked());

        /// <summary>Shell navigation to a route, e.g. "//SitesPage"; waits until it is done.</summary>
        protected void GoTo(string route)
        {
            var navigation = OnMain(() => Shell.Current.GoToAsync(route));
            Assert.True(navigation.Wait(TimeSpan.FromSeconds(10)), "GoToAsync " + route);
        }

        void StopApp()
        {
            if (App == null)
                return;
            // The app leaves the screen first, and the disconnection below pushes no ComputersPage: such a
            // page's connection thread would otherwise go on after the page is gone, into the next test.
            PhoneHost.Stop();
            App.ComputersPageShowed = true;
            // The Microphone page lives as long as the app on the phone: its connection loops and
            // links are stopped here, so they cannot reach the next app through the static App.
            var recorder = OnMain(() => CurrentShell.Items.SelectMany(item => item.Items).SelectMany(section => section.Items)
                .Select(content => ((IShellContentController)content).Page).OfType<AudioRecorderPage>().FirstOrDefault());
            if (recorder != null)
            {
                // Once its attempt has stopped, the page counts as connecting for good: its delayed reconnects
                // (2 s after another site is chosen or the proxy is lost) then wait or give up, instead of
                // connecting the next test's workstation.
                var connecting = RecorderField("pelteMexIsConnecting");
                RecorderField("shouldStopPelteMexConnection").SetValue(recorder, true);
                WaitUntil(() =>
                {
                    if ((bool)connecting.GetValue(recorder))
                        return false;
                    connecting.SetValue(recorder, true);
                    return true;
                }, "the Microphone page's connection stopped", 20);
                recorder.DisconnectPelteMex(false);
            }
            PhoneHost.Stop();
            App.VSDatingClient?.Stop();
            App.VSDatingClient = null;
            App.VSDatingClientListChangedEventAttached = false;
            App.IncomingVConf = null;
            App.DefaultSite = null;
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            App.ComputersPageShowed = false;
            // Drops the app's services (e.g. the SitesStore holding its list) so the next start makes new ones.
            var services = (IDictionary)typeof(DependencyService).GetField("DependencyImplementations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (typeof(DependencyService).GetField("s_dependencyLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                services.Clear();
            App = null;
        }

        static FieldInfo RecorderField(string name) => typeof(AudioRecorderPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

        public void Dispose()
        {
            StopApp();
            servers.ForEach(server => server.Stop());
            Console.SetOut(consoleOut);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable(WavMicrophone.FileVariable, null);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        static string Tail(string text) => text.Length > 3000 ? text.Substring(text.Length - 3000) : text;
    }
}
