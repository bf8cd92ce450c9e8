// The sites, through the pages as the shell opens them: the list, adding by hand or from a
// .vconf file, editing and deleting, and choosing the active site in the flyout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using PelteMex.Models;
using PelteMex.Views;
using Xamarin.Forms;
using Xunit;

namespace PelteMex.Tests
{
    public class SitesTests : AppTest
    {
        // A port of this machine where nothing listens: the Microphone page tries it and retries.
        static readonly int Port = FreePort();

        [Fact]
        public void SitesPage_ShowsSavedSites_OrTheEmptyView()
        {
            Start();
            var list = OpenSites();
            Assert.Empty(ShownSites(list));
            // With no saved sites, the list shows its EmptyView, whose labels include this text.
            Assert.Contains("Aucun site n'a été créé", Descendants((Element)list.EmptyView).OfType<Label>().Select(l => l.Text));

            var hidden = NewSite("s2", "Clinique", "martin");
            // A site with ShowProperties false shows only its name and login, without the URL.
            hidden.ShowProperties = false;
            SaveSites(NewSite("s1", "Cabinet", "dupont"), hidden);
            // Restart reloads sites.conf, so the rows come from the saved file in save order.
            Restart();
            Assert.Equal(new[] { new[] { "Cabinet", "127.0.0.1", "dupont" }, new[] { "Clinique", "martin" } }, ShownSites(OpenSites()));
        }

        [Fact]
        public void AddButton_SavesTheFirstSiteAsActive_AndCancelAsksOnceANameIsTyped()
        {
            Start();
            var list = OpenSites();
            var form = OpenNewSitePage();
            Type(form, "NameEntry", "Cabinet");
            Type(form, "LoginEntry", "dupont");
            Type(form, "URLEntry", "127.0.0.1");
            foreach (var port in new[] { "ServerPortEntry", "AudioPortEntry", "CommandPortEntry" })
                Type(form, port, Port.ToString());
            Tap(ButtonOf(form, "Sauvegarder"));
            WaitUntil(() => CurrentPage is SitesPage, "back to the list");

            var saved = Assert.Single(SavedSites());
            // The first site saved becomes active and also becomes App.DefaultSite.
            Assert.Equal(("Cabinet", "dupont", "127.0.0.1", Port, Port, Port, true), (saved.Name, saved.Login, saved.URL, saved.ServerPort, saved.AudioPort, saved.CommandPort, saved.IsActive));
            Assert.Equal(saved.Id, App.DefaultSite.Id);
            Assert.Equal(new[] { new[] { "Cabinet", "127.0.0.1", "dupont" } }, ShownSites(list));
            // Flyout entries are titled "Name (Login)".
            Assert.Equal("\uf058", FlyoutGlyphs()["Cabinet (dupont)"]);

            form = OpenNewSitePage();
            Type(form, "NameEntry", "Clinique");
            Tap(ButtonOf(form, "Annuler"));
            var alert = WaitForAlert();
            Assert.Equal("Annuler la création ?", alert.Message);
            // Answering no keeps the form open, so a second Annuler must ask again.
            Answer(alert, false);
            Tap(ButtonOf(form, "Annuler"));
            alert = WaitForAlert();
            // While the alert is up, the form is still the current page.
            Assert.Same(form, CurrentPage);
            Answer(alert, true);
            WaitUntil(() => CurrentPage is SitesPage, "back to the list after Oui");
            // A cancelled creation writes nothing, so only the first site remains.
            Assert.Single(SavedSites());
        }

        [Fact]
        public void VConfFile_OpensFilledLockedForm_AndACodeOfAnotherAppFillsNothing()
        {
            // Starting the app with a site code opens the new-site form, already filled, inside
            // the sites section.
            Start(VConf("VMIKSITECONF", "Cabinet", "dupont", "127.0.0.1", Port, "0", "1", "0"));
            // The page can appear before its fields are filled, so the wait also requires the
            // name.
            WaitUntil(() => CurrentPage is NewSitePage && ((Entry)CurrentPage.FindByName("NameEntry")).Text == "Cabinet", "the filled NewSitePage");
            var form = CurrentPage;
            Assert.Equal("Gestion des sites", OnMain(() => CurrentShell.CurrentItem.Title));
            Assert.Equal(new[] { "Cabinet", "dupont", "127.0.0.1", Port.ToString(), Port.ToString(), Port.ToString() }, Entries(form).Select(e => e.Text));
            Assert.All(Entries(form), e => Assert.True(e.IsReadOnly && e.IsVisible));
            Tap(ButtonOf(form, "Sauvegarder"));
            WaitUntil(() => CurrentPage is SitesPage, "back to the list");
            var saved = Assert.Single(SavedSites());
            // The file's flags 0, 1, 0 become CanEditName false, ShowProperties true and
            // CanEditProperties false.
            Assert.Equal(("Cabinet", "dupont", Port, false, true, false), (saved.Name, saved.Login, saved.CommandPort, saved.CanEditName, saved.ShowProperties, saved.CanEditProperties));

            // A file opened while the app runs, as the Android head passes it on.
            App.LoadIncomingVConf(VConf("AUTREAPPLI", "Clinique", "martin", "127.0.0.1", Port, "1", "1", "1"));
            WaitUntil(() => CurrentPage is NewSitePage && CurrentPage != form, "a new NewSitePage");
            var alert = WaitForAlert();
            Assert.Equal("Le QR-Code scanné n'est pas destiné à être utilisé par cette application", alert.Message);
            Answer(alert, false);
            // Any read-only entry shows as "verrouillé" here, so the match proves every entry
            // stays empty or 0 and unlocked.
            Assert.Equal(new[] { "", "", "", "0", "0", "0" }, Entries(CurrentPage).Select(e => e.IsReadOnly ? "verrouillé" : e.Text ?? ""));
        }

        [Fact]
        public void SiteDetailPage_SavesAllowedChanges_AsksBeforeDroppingThem_AndDeletes()
        {
            var locked = NewSite("s2", "Clinique", "martin");
            locked.CanEditName = locked.CanEditProperties = false;
            var active = NewSite("s1", "Cabinet", "dupont");
            active.IsActive = true;
            // There are three sites: s1 is active, s2 is locked, and s3 is plain.
            SaveSites(active, locked, NewSite("s3", "Hôpital", "durand"));
            Start();
            var list = OpenSites();

            var detail = OpenSite(list, "Clinique");
            // On a locked site, save is disabled and the name is read-only, and Annuler returns
            // without asking.
            Assert.False(OnMain(() => ButtonOf(detail, "Sauvegarder").IsEnabled));
            Assert.True(OnMain(() => ((Entry)detail.FindByName("NameEntry")).IsReadOnly));
            Tap(ButtonOf(detail, "Annuler"));
            WaitUntil(() => CurrentPage is SitesPage, "back without asking");

            detail = OpenSite(list, "Cabinet");
            // The detail page's title is the site's name.
            Assert.Equal(("Cabinet", true), OnMain(() => (detail.Title, ButtonOf(detail, "Sauvegarder").IsEnabled)));
            Assert.Equal(new[] { "Cabinet", "dupont", "127.0.0.1", Port.ToString(), Port.ToString(), Port.ToString() }, Entries(detail).Select(e => e.Text));
            Type(detail, "NameEntry", "Cabinet Nord");
            Type(detail, "LoginEntry", "dupont2");
            Tap(ButtonOf(detail, "Sauvegarder"));
            WaitUntil(() => CurrentPage is SitesPage, "back after saving");
            var saved = SavedSites().Single(s => s.Id == "s1");
            // Editing the active site keeps it active, and App.DefaultSite takes the new login.
            Assert.Equal(("Cabinet Nord", "dupont2", true, true, "dupont2"), (saved.Name, saved.Login, saved.IsActive, saved.CanEditName, App.DefaultSite.Login));
            Assert.Equal("\uf058", FlyoutGlyphs()["Cabinet Nord (dupont2)"]);

            detail = OpenSite(list, "Cabinet Nord");
            Type(detail, "NameEntry", "Autre");
            Tap(ButtonOf(detail, "Annuler"));
            var alert = WaitForAlert();
            Assert.Equal("Annuler les modifications ?", alert.Message);
            Answer(alert, true);
            WaitUntil(() => CurrentPage is SitesPage, "back after Oui");
            // Answering yes to the prompt drops the typed name, so the saved name is unchanged.
            Assert.Equal("Cabinet Nord", SavedSites().Single(s => s.Id == "s1").Name);

            detail = OpenSite(list, "Cabinet Nord");
            // The detail page has a single toolbar item; activating it deletes the site, as a tap
            // would.
            OnMain(() => ((IMenuItemController)detail.ToolbarItems.Single()).Activate());
            WaitUntil(() => CurrentPage is SitesPage, "back after deleting");
            var remaining = SavedSites();
            // Deleting the active s1 makes s2 active here, while s3 stays inactive.
            Assert.Equal(new[] { ("s2", true), ("s3", false) }, remaining.Select(s => (s.Id, s.IsActive)));
            Assert.Equal("s2", App.DefaultSite.Id);
            Assert.Equal(new[] { "Clinique", "Hôpital" }, ShownSites(list).Select(texts => texts[0]));
            // The flyout icon changes after the page returns, so the test waits for it.
            WaitUntil(() => FlyoutGlyphs()["Clinique (martin)"] == "\uf058", "the flyout's check on Clinique");
        }

        [Fact]
        public void FlyoutSiteEntry_MakesItActive_AndTheActiveOneDoesNothing()
        {
            var active = NewSite("s1", "Cabinet", "dupont");
            active.IsActive = true;
            SaveSites(active, NewSite("s2", "Clinique", "martin"));
            Start();
            var changes = new List<string>();
            // Records each SelectedSiteChanged id under a lock, since the handler may run on
            // another thread than the test.
            MessagingCenter.Subscribe<string>(this, "SelectedSiteChanged", id => { lock (changes) changes.Add(id); });
            OpenSites();

            TapFlyout("Clinique (martin)");
            // Tapping a non-active site opens AudioRecorderPage and sends exactly one message
            // carrying its id.
            WaitUntil(() => CurrentPage is AudioRecorderPage && changes.Count == 1, "the Microphone page and SelectedSiteChanged");
            Assert.Equal("s2", changes.Single());
            var glyphs = FlyoutGlyphs();
            // The two sites swap icon glyphs in the flyout.
            Assert.Equal(("\uf111", "\uf058"), (glyphs["Cabinet (dupont)"], glyphs["Clinique (martin)"]));
            Assert.Equal(new[] { ("s1", false), ("s2", true) }, SavedSites().Select(s => (s.Id, s.IsActive)));
            Assert.Equal("s2", App.DefaultSite.Id);
            // Choosing a site also closes the flyout.
            Assert.False(OnMain(() => CurrentShell.FlyoutIsPresented));

            OpenSites();
            TapFlyout("Clinique (martin)");
            // Tapping the already active site keeps SitesPage current and sends no further
            // message.
            Assert.IsType<SitesPage>(CurrentPage);
            Assert.Single(changes);
            Assert.Equal("\uf058", FlyoutGlyphs()["Clinique (martin)"]);
        }

        /// <summary>
        /// Every site built here is fully editable, shows its properties, and uses the shared port.
        /// </summary>
        static Site NewSite(string id, string name, string login) => new Site
        {
            Id = id, Name = name, Login = login, URL = "127.0.0.1", ServerPort = Port, AudioPort = Port, CommandPort = Port,
            CanEditName = true, CanEditProperties = true, ShowProperties = true
        };

        // The site code of a .vconf file: Base64 of the fields joined by '|'.
        static string VConf(string check, string name, string login, string url, int port, string editName, string showProperties, string editProperties) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("|", check, name, login, url, port, port, port, editName, showProperties, editProperties)));

        /// <summary>
        /// Reads sites.conf on each call, so it always sees what the app last wrote.
        /// </summary>
        List<Site> SavedSites() => JsonConvert.DeserializeObject<List<Site>>(File.ReadAllText(Path.Combine(DataFolder, "sites.conf")));

        /// <summary>
        /// Maps each flyout entry's text to its icon glyph, or null when the icon is not a
        /// FontImageSource; entries without text are skipped, and duplicate texts would make
        /// ToDictionary throw.
        /// </summary>
        Dictionary<string, string> FlyoutGlyphs() => FlyoutEntries().Where(e => EntryText(e) != null)
            .ToDictionary(EntryText, e => ((e as BaseShellItem)?.Icon as FontImageSource)?.Glyph);

        CollectionView OpenSites()
        {
            TapFlyout("Gestion des sites");
            WaitUntil(() => CurrentPage is SitesPage, "SitesPage shown");
            // The list is the page's element named SitesListView.
            return (CollectionView)CurrentPage.FindByName("SitesListView");
        }

        Page OpenNewSitePage()
        {
            // Tapping the page's add button opens the new-site form.
            Tap(CurrentPage.FindByName<ImageButton>("AddSiteButton"));
            WaitUntil(() => CurrentPage is NewSitePage, "NewSitePage shown");
            return CurrentPage;
        }

        // Taps the site's row as a finger would: its tap gesture runs the list's SiteTapped.
        Page OpenSite(CollectionView list, string name)
        {
            // Picks the row whose first label matches the site name.
            var row = OnMain(() => ItemViews(list).First(v => Descendants(v).OfType<Label>().First().Text == name));
            // Single requires the row to hold exactly one gesture recognizer, and it must be a
            // TapGestureRecognizer.
            var tap = (TapGestureRecognizer)Descendants(row).OfType<View>().SelectMany(v => v.GestureRecognizers).Single();
            // Runs the tap's command with its parameter on the main thread, as a real tap would.
            OnMain(() => tap.Command.Execute(tap.CommandParameter));
            WaitUntil(() => CurrentPage is SiteDetailPage, "SiteDetailPage shown");
            return CurrentPage;
        }

        // The rows of the list as the phone's renderer makes them: the item template, bound to the
        // item and a logical child of the list.
        static List<View> ItemViews(CollectionView list) => ((IEnumerable<object>)list.ItemsSource).Select(item =>
        {
            // Each call builds fresh views from the template, so rows from separate calls are
            // distinct objects.
            var view = (View)list.ItemTemplate.CreateContent();
            list.AddLogicalChild(view);
            view.BindingContext = item;
            return view;
        }).ToList();

        static string[][] ShownSites(CollectionView list) => OnMain(() => ItemViews(list).Select(row =>
        {
            // Each built row is detached from the list again, so repeated calls do not keep adding
            // logical children; only visible labels are read.
            list.RemoveLogicalChild(row);
            return Descendants(row).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToArray();
        }).ToArray());

        static IEnumerable<Entry> Entries(Page page) => OnMain(() => Descendants(page).OfType<Entry>().ToList());

        /// <summary>
        /// Single fails when no button, or more than one, has this text.
        /// </summary>
        static Button ButtonOf(Page page, string text) => OnMain(() => Descendants(page).OfType<Button>().Single(b => b.Text == text));

        /// <summary>
        /// Sets the entry's Text on the main thread, as typing would.
        /// </summary>
        static void Type(Page page, string entry, string text) => OnMain(() => ((Entry)page.FindByName(entry)).Text = text);
    }
}
