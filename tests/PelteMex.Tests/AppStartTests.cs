// The app's start on the stand-in phone (shell, saved sites and workstation), its theme
// switch and its About page.
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using PelteMex.Models;
using PelteMex.Views;
using Xamarin.Forms;
using Xunit;

namespace PelteMex.Tests
{
    public class AppStartTests : AppTest
    {
        /// <summary>
        /// The running assembly's version, which both the flyout footer and the About page must
        /// show.
        /// </summary>
        static readonly string Version = Assembly.GetEntryAssembly().GetName().Version.ToString();

        /// <summary>
        /// The shell's flyout footer, read inside OnMain like every other shell access in these
        /// tests.
        /// </summary>
        Element Footer => OnMain(() => (Element)CurrentShell.FlyoutFooter);

        // The theme button's glyph and the flyout's background, as the shell shows them.
        (string, object) ThemeShown() => OnMain(() => (((FontImageSource)Descendants(Footer).OfType<ImageButton>().Last().Source).Glyph, (object)CurrentShell.FlyoutBackgroundColor));

        /// <summary>
        /// Returns the application-wide resource object itself, so the background colour can be
        /// compared with the very value the theme is built from.
        /// </summary>
        static object Resource(string key) => OnMain(() => Application.Current.Resources[key]);

        [Fact]
        public void Start_ShowsMicrophonePage_ThenSavedSitesAndWorkstation()
        {
            // A first start with nothing saved lands on the Microphone page, with two named flyout
            // entries and a third entry that has no text.
            Start();
            Assert.IsType<AudioRecorderPage>(CurrentPage);
            Assert.Equal(new[] { "Microphone", "Gestion des sites", null }, FlyoutEntries().Select(EntryText));
            Assert.Equal(new[] { Version, "Release" }, Descendants(Footer).OfType<Label>().Select(l => l.Text));

            // With no saved workstation the app saves the cleared choice in the background: let it land first.
            WaitUntil(() => File.Exists(Path.Combine(DataFolder, "computer.conf")), "the cleared workstation saved");
            // No server runs in this test: every link of both sites is saved with one free local
            // port.
            var port = FreePort();
            SaveSites(new Site { Id = "s1", Name = "Cabinet", Login = "dupont", URL = "127.0.0.1", ServerPort = port, CommandPort = port, AudioPort = port },
                      new Site { Id = "s2", Name = "Clinique", Login = "martin", URL = "127.0.0.1", ServerPort = port, CommandPort = port, AudioPort = port, IsActive = true });
            SaveComputer(new Computer { Id = "pc1", VocalDirectPcName = "POSTE-1", VocalDirectPcIP = "127.0.0.1", Login = "martin" });
            // The restart is what loads the saved sites and workstation into the flyout and the
            // App defaults.
            Restart();

            // Entries with no text are dropped first, because ToDictionary throws on a null key.
            // Site entries are keyed "Name (Login)".
            var glyphs = FlyoutEntries().Where(e => EntryText(e) != null).ToDictionary(EntryText, e => ((e as BaseShellItem)?.Icon as FontImageSource)?.Glyph);
            // The inactive site and the active one carry different glyphs, and the active site
            // becomes App.DefaultSite.
            Assert.Equal("\uf111", glyphs["Cabinet (dupont)"]);
            Assert.Equal("\uf058", glyphs["Clinique (martin)"]);
            Assert.Equal("s2", App.DefaultSite.Id);
            Assert.Equal("POSTE-1", App.DefaultComputer.VocalDirectPcName);
        }

        [Fact]
        public void ModeButton_SwitchesTheme_AndNextStartRestoresIt()
        {
            Start();
            Assert.Equal(OSAppTheme.Light, OnMain(() => Application.Current.UserAppTheme));
            Assert.Equal(("\uf186", Resource("LightBackgroundColor")), ThemeShown());
            // The theme button is the last ImageButton in the footer; the About button is the
            // first.
            Tap(Descendants(Footer).OfType<ImageButton>().Last());
            Assert.Equal(OSAppTheme.Dark, OnMain(() => Application.Current.UserAppTheme));
            Assert.Equal(("\uf185", Resource("DarkBackgroundColor")), ThemeShown());

            // The dark choice survives a restart, so it is saved and not only applied.
            Restart();
            Assert.Equal(OSAppTheme.Dark, OnMain(() => Application.Current.UserAppTheme));
            // Switching back and restarting shows that light is saved too, not just the
            // first-start default.
            Tap(Descendants(Footer).OfType<ImageButton>().Last());
            Restart();
            Assert.Equal(OSAppTheme.Light, OnMain(() => Application.Current.UserAppTheme));
        }

        [Fact]
        public void AboutButton_OpensAboutPageOncePerFlyoutOpening_AndItsLinks()
        {
            Start();
            var about = Descendants(Footer).OfType<ImageButton>().First();
            // Two taps within one opening of the flyout, and a third once About is shown, must
            // push only one AboutPage.
            OpenFlyout();
            Tap(about);
            Tap(about);
            WaitUntil(() => CurrentPage is AboutPage, "About page shown");
            Tap(about);
            Assert.Equal(1, OnMain(() => CurrentShell.Navigation.NavigationStack.OfType<AboutPage>().Count()));

            var page = CurrentPage;
            Assert.Contains(Descendants(page).OfType<Label>(), l => l.Text == "v." + Version);
            // Each button is expected to log one browser opening, in the order the page lists its
            // buttons.
            foreach (var button in Descendants(page).OfType<Button>())
                Tap(button);
            Assert.Equal(new[] { "Navigateur : ouverture de https://www.logiciel.example/documentation", "Navigateur : ouverture de https://www.logiciel.example/" },
                         Log.Split('\n').Where(line => line.StartsWith("Navigateur")).Select(line => line.Trim()));

            // Opening the flyout again re-arms the button, so a second AboutPage lands on the
            // navigation stack.
            OpenFlyout();
            Tap(about);
            WaitUntil(() => CurrentShell.Navigation.NavigationStack.OfType<AboutPage>().Count() == 2, "About again after the flyout opened");
        }
    }
}
