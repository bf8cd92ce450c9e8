// The workstation list (ComputersPage) of the active site's login, from the stand-in
// workstation's proxy: listing, choosing one, and the connection lost and back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PelteMex.Models;
using PelteMex.Views;
using VocalDirect;
using Xamarin.Forms;
using Xunit;

namespace PelteMex.Tests
{
    public class ComputersTests : AppTest
    {
        /// <summary>
        /// Two workstations of one login and one of another, each with its own address so their Ids
        /// differ.
        /// </summary>
        static Workstation[] BobAndAlice() => new[]
        {
            new Workstation("POSTE-1", "bob", "127.0.0.1"),
            new Workstation("POSTE-2", "bob", "127.0.0.2"),
            new Workstation("POSTE-ALICE", "alice", "127.0.0.3")
        };

        /// <summary>
        /// The list control, found by its x:Name.
        /// </summary>
        static CollectionView ListView(Page page) => page.FindByName<CollectionView>("ComputersListView");

        // What the list shows (name and login of each workstation), read on the main thread.
        List<Computer> Listed(Page page) => OnMain(() => (ListView(page).ItemsSource as IEnumerable<Computer>)?.ToList() ?? new List<Computer>());

        /// <summary>
        /// Labels of the view shown while the list is empty, such as the retry countdown.
        /// </summary>
        static IEnumerable<string> EmptyViewTexts(Page page) => Descendants((Element)ListView(page).EmptyView).OfType<Label>().Select(l => l.Text);

        // The ComputersPage that the Microphone page pushes (active site, no saved workstation), once it lists bob's two.
        ComputersPage WaitForBobsList()
        {
            // The page is shown before the server answers, so the two waits are separate.
            WaitUntil(() => CurrentPage is ComputersPage, "ComputersPage shown");
            var page = (ComputersPage)CurrentPage;
            WaitUntil(() => Listed(page).Count == 2, "bob's workstations listed");
            return page;
        }

        // Pushes the page as the Microphone page does.
        void PushComputersPage() => OnMain(() => { Shell.Current.Navigation.PushAsync(new ComputersPage(true)); });

        // A tap on a list item: its template, bound to the workstation inside the list, runs its TapGestureRecognizer's command.
        void TapItem(Page page, Computer computer) => OnMain(() =>
        {
            var item = (View)ListView(page).ItemTemplate.CreateContent();
            // The item is placed in the list's element tree and bound to the workstation, as a
            // real list item would be.
            item.Parent = ListView(page);
            item.BindingContext = computer;
            // Single() requires exactly one tap recognizer in the item template.
            var tap = Descendants(item).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().Single();
            tap.Command.Execute(tap.CommandParameter);
        });

        [Fact]
        public void List_ShowsTheWorkstationsOfTheSiteLogin()
        {
            var server = StartVocalDirect(BobAndAlice());
            SaveSites(SiteOf(server, "Cabinet", "bob"));
            Start();

            var page = WaitForBobsList();
            // The workstation of the other login is left out, and the order follows the server's.
            Assert.Equal(new[] { ("POSTE-1", "bob"), ("POSTE-2", "bob") }, Listed(page).Select(c => (c.VocalDirectPcName, c.Login)));
        }

        [Fact]
        public void List_WithoutActiveSiteGoesToSites_WithProxyDownCountsDownThenConnects()
        {
            var server = StartVocalDirect(BobAndAlice());
            // The server is stopped before anything connects to it.
            server.Stop();
            var site = SiteOf(server, "Cabinet", "bob");
            // Saved inactive: without an active site the list page sends the user to Gestion des
            // sites.
            site.IsActive = false;
            SaveSites(site);
            Start();
            PushComputersPage();
            WaitUntil(() => CurrentPage is SitesPage, "Gestion des sites shown");

            site.IsActive = true;
            SaveSites(site);
            Restart();
            PushComputersPage();
            WaitUntil(() => CurrentPage is ComputersPage, "ComputersPage shown");
            var page = CurrentPage;
            // With an active site but the server down, the empty view counts down to the next
            // attempt.
            WaitUntil(() => EmptyViewTexts(page).Contains("Nouvelle tentative dans 5 secondes..."), "countdown shown");

            server.Start();
            // Starting the server is enough for the countdown's next attempt to fill the list.
            WaitUntil(() => Listed(page).Count == 2, "bob's workstations listed once the proxy is up");
        }

        [Fact]
        public void ComputerTapped_SetsAndSavesTheWorkstation_ClosesThePage_NextStartReloadsIt()
        {
            var server = StartVocalDirect(BobAndAlice());
            SaveSites(SiteOf(server, "Cabinet", "bob"));
            Start();
            var page = WaitForBobsList();
            var states = new List<string>();
            // Records every state the page publishes from here on.
            MessagingCenter.Subscribe<string>(this, "ComputersPageStateChanged", state => { lock (states) states.Add(state); });

            var chosen = Listed(page).Single(c => c.VocalDirectPcName == "POSTE-2");
            TapItem(page, chosen);
            WaitUntil(() => CurrentPage is AudioRecorderPage, "ComputersPage closed");

            var expected = (Environment.MachineName + "POSTE-2127.0.0.2", "POSTE-2", "127.0.0.2", "bob");
            (string, string, string, string) Fields(Computer c) => (c.Id, c.VocalDirectPcName, c.VocalDirectPcIP, c.Login);
            Assert.Equal(expected, Fields(App.DefaultComputer));
            // The choice is also written to computer.conf as JSON with the same four fields.
            Assert.Equal(expected, Fields(JsonConvert.DeserializeObject<Computer>(File.ReadAllText(Path.Combine(DataFolder, "computer.conf")))));
            // Tapping the item publishes exactly one state, "closed".
            lock (states) Assert.Equal(new[] { "closed" }, states);

            Restart();
            // After a restart the default workstation is read back from that file.
            Assert.Equal(expected, Fields(App.DefaultComputer));
        }

        [Fact]
        public void ConnectionLost_PageTriesOnce_ShowsTheLoss_RetryBringsTheListBack()
        {
            var server = StartVocalDirect(BobAndAlice());
            SaveSites(SiteOf(server, "Cabinet", "bob"));
            Start();
            var page = WaitForBobsList();

            server.Stop();
            // The log line written for each automatic reconnection attempt, which names the
            // server's proxy port.
            var retry = "VSDatingClient not Running -  Nouvelle tentative de connexion à [127.0.0.1:" + server.ProxyPort + "]";
            WaitUntil(() => page.FindByName<Label>("InfoLabel").Text == "La connexion au serveur a été perdue." && page.FindByName<View>("InfoFrame").IsVisible
                            && page.FindByName<View>("InfoRetryButton").IsVisible, "the loss shown, with a retry button");
            // One automatic attempt, not a loop hammering the server.
            System.Threading.Thread.Sleep(1000);
            // Exactly one attempt is logged in that second.
            Assert.Single(Log.Split('\n'), line => line.Contains(retry));

            server.Start();
            // Releasing the retry button reconnects; the list fills again and the banner hides.
            OnMain(() => ((IButtonController)page.FindByName<Element>("InfoRetryButton")).SendReleased());
            WaitUntil(() => Listed(page).Count == 2 && !page.FindByName<View>("InfoFrame").IsVisible, "bob's workstations listed again");
        }
    }
}
