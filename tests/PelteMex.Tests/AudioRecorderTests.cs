// The Microphone page (AudioRecorderPage) against the stand-in workstation: connecting, the
// remote-control buttons and the states they bring, the refusals, the lost link and another site.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using PelteMex.Models;
using PelteMex.ViewModels;
using PelteMex.Views;
using VocalDirect;
using Xamarin.Forms;
using Xunit;
using static BridaLor.PelteMexActionsObj;

namespace PelteMex.Tests
{
    /// <summary>What the Microphone page tests share: the stand-in workstation and the page's named elements.</summary>
    public abstract class MicrophonePageTest : AppTest
    {
        protected Workstation Poste(string name, string version = "8.5.0.0", bool pushToTalk = false, bool workFlow = false, RecognitionTypes recognition = RecognitionTypes.Online) =>
            new Workstation(name, "bob", "127.0.0.1", version, pushToTalk, Path.Combine(DataFolder, "dictations"), workFlow, recognition);

        /// <summary>The site "Cabinet" of bob on this server and the workstation saved as the list saves it.</summary>
        protected void SaveSiteAndComputer(VocalDirectServer server, Workstation poste, string login = "bob")
        {
            // Only the "Cabinet" site is saved, pointing at this server's ports.
            SaveSites(SiteOf(server, "Cabinet", "bob"));
            // The Id joins machine name, workstation name and address with no separator, as the
            // list does when a workstation is tapped. The login argument lets a test save a login
            // the workstation does not belong to.
            SaveComputer(new Computer { Id = Environment.MachineName + poste.Name + poste.Address, VocalDirectPcName = poste.Name, VocalDirectPcIP = poste.Address, Login = login });
        }

        /// <summary>Starts the app on its saved workstation and waits until the page is connected to it.</summary>
        protected AudioRecorderPage StartConnected(VocalDirectServer server, Workstation poste)
        {
            // A saved site and workstation make the start connect directly, without pushing the
            // workstation list.
            SaveSiteAndComputer(server, poste);
            Start();
            var page = (AudioRecorderPage)CurrentPage;
            WaitUntilConnected(page, poste.Name);
            return page;
        }

        /// <summary>
        /// Connected means all three hold at once: the title names the workstation, the info frame
        /// is hidden and the state reads "En attente".
        /// </summary>
        protected void WaitUntilConnected(AudioRecorderPage page, string name) =>
            WaitUntil(() => page.Title == "Mic. - " + name && !Get<View>(page, "InfoFrame").IsVisible && State(page) == "En attente", "connected to " + name);

        /// <summary>
        /// Finds an element by its x:Name in the page's name scope.
        /// </summary>
        protected static T Get<T>(Page page, string name) => page.FindByName<T>(name);

        protected static string State(Page page) => OnMain(() => Get<Label>(page, "StateLabel").Text);

        /// <summary>
        /// Goes through IButtonController, the same path as a touch going down, so the page's
        /// Pressed handlers run.
        /// </summary>
        protected static void Press(Page page, string button) => OnMain(() => ((IButtonController)Get<Element>(page, button)).SendPressed());

        protected static void Release(Page page, string button) => OnMain(() => ((IButtonController)Get<Element>(page, button)).SendReleased());

        /// <summary>
        /// Press and then release: the workstation must see both the Down and the Up event of the
        /// button, as the SEND log checks.
        /// </summary>
        protected static void Click(Page page, string button)
        {
            Press(page, button);
            Release(page, button);
        }

        /// <summary>
        /// Compares by reference with the page resource, so only the resource image itself counts
        /// as shown. Call it on the main thread, inside OnMain or a WaitUntil.
        /// </summary>
        protected static bool Shows(Page page, string button, string image) => Get<ImageButton>(page, button).Source == page.Resources[image];

        protected static bool Styled(Page page, string button, string style) => Get<ImageButton>(page, button).Style == page.Resources[style];
    }

    public class AudioRecorderTests : MicrophonePageTest
    {
        /// <summary>
        /// Text of the page's info banner, read on the main thread.
        /// </summary>
        static string Info(Page page) => OnMain(() => Get<Label>(page, "InfoLabel").Text);

        // The workstation list the page opened, once it lists the site's one workstation (its connection
        // thread has then run: it does not outlive the test).
        ComputersViewModel WaitForList()
        {
            // No workstation is saved, so the Microphone page pushes this list.
            WaitUntil(() => CurrentPage is ComputersPage, "workstation list shown");
            var list = (ComputersViewModel)CurrentPage.BindingContext;
            // The list has run its connection when the single workstation appears.
            WaitUntil(() => list.ComputersCollection.Count == 1, "the workstation listed");
            return list;
        }

        [Fact]
        public void Connect_OpensTheListThenConnectsTheChosenWorkstation_AndASavedOneStraightAway()
        {
            var poste = Poste("POSTE-1");
            var server = StartVocalDirect(poste);
            SaveSites(SiteOf(server, "Cabinet", "bob"));
            Start();
            var page = (AudioRecorderPage)CurrentPage;

            var list = WaitForList();
            // Runs the item command directly, as a tap on the first item would.
            OnMain(() => list.ComputerTapped.Execute(list.ComputersCollection[0]));
            WaitUntilConnected(page, "POSTE-1");
            // After the choice the list closes, and the same Microphone page instance is current
            // again.
            Assert.Same(page, CurrentPage);

            // The choice was saved: the next start connects to it without the list.
            Restart();
            page = (AudioRecorderPage)CurrentPage;
            WaitUntilConnected(page, "POSTE-1");
            Assert.Same(page, CurrentPage);
        }

        [Fact]
        public void Buttons_ReachTheWorkstation_AndItsStatesChangeThePage()
        {
            var poste = Poste("POSTE-1");
            var page = StartConnected(StartVocalDirect(poste), poste);
            // When idle, the New/Send button shows its New image.
            Assert.True(OnMain(() => Shows(page, "NewSendButton", "NewButtonImage")));

            // The same button opens a dictation and then switches to its Send image.
            Click(page, "NewSendButton");
            WaitUntil(() => Get<Label>(page, "TitleLabel").Text == "Dictée directe" && State(page) == "Pause" && Shows(page, "NewSendButton", "SendButtonImage"), "dictation opened");
            Assert.True(poste.State.IsInDictation);

            Click(page, "RecordButton");
            WaitUntil(() => State(page) == "Enregistrement" && Shows(page, "RecordButton", "StopButtonImage"), "recording");
            // Audio lengths count 1000 per second of audio (slider maximum = µ-law bytes / 16 at
            // 16 kHz), so 600 is 0.6 s received.
            WaitUntil(() => poste.State.DictationAudioLength >= 600, "audio received");
            Click(page, "RecordButton");
            WaitUntil(() => State(page) == "Pause", "recording stopped");
            // Once paused with audio recorded, every playback and edit control is enabled.
            foreach (var name in new[] { "PlayPauseButton", "RewindButton", "ForwardButton", "DeleteButton", "NewSendButton", "AudioSlider" })
                Assert.True(OnMain(() => Get<View>(page, name).IsEnabled), name + " enabled");
            var length = poste.State.DictationAudioLength;
            Assert.True(length >= 600, "length " + length);
            // Right after recording, the workstation's position is at the end of the audio.
            Assert.Equal(length, poste.State.DictationAudioPosition);

            // Rewind and forward act while they are held: the position reaches 0 or the end, and
            // releasing returns to "Pause".
            Press(page, "RewindButton");
            WaitUntil(() => State(page) == "Retour arrière" && poste.State.DictationAudioPosition == 0, "rewound while held");
            Release(page, "RewindButton");
            WaitUntil(() => State(page) == "Pause", "rewind released");
            Press(page, "ForwardButton");
            WaitUntil(() => State(page) == "Avance rapide" && poste.State.DictationAudioPosition == length, "forwarded while held");
            Release(page, "ForwardButton");
            WaitUntil(() => State(page) == "Pause", "forward released");

            var slider = OnMain(() => Get<Slider>(page, "AudioSlider"));
            // Setting Value alone sends nothing; the drag-completed event makes the page send the
            // position, logged below as "New AudioPosition (100)".
            OnMain(() => { slider.Value = 100; ((ISliderController)slider).SendDragCompleted(); });
            WaitUntil(() => poste.State.DictationAudioPosition == 100, "position sent");

            Click(page, "PlayPauseButton");
            WaitUntil(() => State(page) == "Lecture" && Shows(page, "PlayPauseButton", "PauseButtonImage"), "playing");
            Click(page, "PlayPauseButton");
            WaitUntil(() => State(page) == "Pause" && Shows(page, "PlayPauseButton", "PlayButtonImage"), "paused");
            var position = poste.State.DictationAudioPosition;
            // Playing from 100 and then pausing moves the position forward without reaching the
            // end, so it lies in 101..length-1.
            Assert.InRange(position, 101, length - 1);

            Click(page, "DeleteButton");
            // With no audio left the slider maximum falls to 1, not 0.
            WaitUntil(() => poste.State.DictationAudioLength == 0 && slider.Maximum == 1, "audio deleted");

            // Cancel leaves the dictation without sending it, so the workstation records no
            // dictation file.
            Click(page, "CancelButton");
            WaitUntil(() => Get<Label>(page, "TitleLabel").Text == "En attente" && State(page) == "En attente" && Shows(page, "NewSendButton", "NewButtonImage"), "dictation cancelled");
            Assert.False(poste.State.IsInDictation);
            Assert.Null(poste.LastDictationPath);

            // Substring(12) strips the 12-character prefix "UI : SEND : ", leaving e.g. "Record
            // Down".
            var sent = Log.Split('\n').Where(line => line.StartsWith("UI : SEND : ")).Select(line => line.Substring(12).Trim()).ToList();
            // Each button must have sent both its Down and its Up event. Sets are used because
            // order and repeats do not matter here.
            foreach (var button in new[] { "New", "Record", "FastRewind", "FastForward", "PlayPause", "Delete", "Cancel" })
                Assert.Subset(sent.ToHashSet(), new[] { button + " Down", button + " Up" }.ToHashSet());
            Assert.Contains("New AudioPosition (100)", sent);
        }

        [Fact]
        public void InsertOverwrite_And_InstructionDictation_OfAWorkflowCorrection_ReachTheWorkstation_AndThePageFollows()
        {
            // A workflow workstation in correction mode opens numbered dictations ("Dictée 1") and
            // enables the instruction and insert/overwrite buttons.
            var poste = Poste("POSTE-1", workFlow: true, recognition: RecognitionTypes.Correction);
            var page = StartConnected(StartVocalDirect(poste), poste);
            Click(page, "NewSendButton");
            WaitUntil(() => Get<Label>(page, "TitleLabel").Text == "Dictée 1" && State(page) == "Pause"
                            && Get<View>(page, "InstDictButton").IsEnabled && Get<View>(page, "InsertOverwriteButton").IsEnabled, "workflow dictation opened");

            // One click switches the recording mode to Overwrite on both the page and the
            // workstation.
            Click(page, "InsertOverwriteButton");
            WaitUntil(() => Shows(page, "InsertOverwriteButton", "OverwriteButtonImage"), "overwrite mode");
            Assert.Equal(VocalDirectRecModes.Overwrite, poste.State.CurrentVocalDirectRecMode);

            // The instruction has its own audio: recorded there, it leaves the dictation empty.
            Click(page, "InstDictButton");
            // In instruction mode the toggle shows the image for going back to dictation, and the
            // record button takes the instruction style.
            WaitUntil(() => Shows(page, "InstDictButton", "DictationButtonImage") && Styled(page, "RecordButton", "RecordInstButtonStyle"), "instruction mode");
            Click(page, "RecordButton");
            WaitUntil(() => poste.State.InstructionAudioLength >= 300, "instruction audio received");
            Click(page, "RecordButton");
            var slider = OnMain(() => Get<Slider>(page, "AudioSlider"));
            // The slider follows the instruction's own audio, so its maximum grows to at least
            // 300.
            WaitUntil(() => State(page) == "Pause" && Styled(page, "RecordButton", "RecordInstButtonStyle") && slider.Maximum >= 300, "instruction recorded");
            Assert.Equal(0, poste.State.DictationAudioLength);

            Click(page, "InstDictButton");
            // Back in dictation mode the slider maximum is 1, because the dictation audio is still
            // empty.
            WaitUntil(() => Shows(page, "InstDictButton", "InstructionButtonImage") && Styled(page, "RecordButton", "RecordButtonStyle") && slider.Maximum == 1, "dictation mode");
            Click(page, "InsertOverwriteButton");
            WaitUntil(() => Shows(page, "InsertOverwriteButton", "InsertionButtonImage"), "insertion mode");
            Assert.Equal(VocalDirectDictationModes.Dictation, poste.State.CurrentVocalDirectDictationMode);
            Assert.Equal(VocalDirectRecModes.Insertion, poste.State.CurrentVocalDirectRecMode);
            // The Log must contain the Down and Up of both toggles.
            foreach (var sent in new[] { "InsertOverwrite Down", "InsertOverwrite Up", "InstructionDictation Down", "InstructionDictation Up" })
                Assert.Contains("UI : SEND : " + sent, Log);
        }

        [Fact]
        public void Refused_WrongLogin_OldVersion_BusyWorkstation()
        {
            var poste = Poste("POSTE-1");
            var server = StartVocalDirect(poste);
            // The saved workstation carries a login other than the workstation owner's, so the
            // connection is refused and the list is shown.
            SaveSiteAndComputer(server, poste, "alice");
            Start();
            var page = (AudioRecorderPage)CurrentPage;
            WaitForList();
            Assert.EndsWith("Login utilisateur invalide", Info(page));

            // The older version gets a different refusal message.
            var old = Poste("POSTE-2", "8.4.0.0");
            SaveSiteAndComputer(StartVocalDirect(old), old);
            Restart();
            page = (AudioRecorderPage)CurrentPage;
            WaitForList();
            Assert.EndsWith("Version de VocalDirect incompatible", Info(page));

            var busy = Poste("POSTE-3");
            var busyServer = StartVocalDirect(busy);
            // A second client takes the command port of the busy workstation first. ReadByte
            // blocks until the server has written to it, so that link is established before the
            // app starts.
            using (var otherPhone = new TcpClient("127.0.0.1", busyServer.CommandPort))
            {
                otherPhone.GetStream().ReadByte();
                // The app is started while the other client still holds the port, and the using
                // block keeps it open until the check is done.
                SaveSiteAndComputer(busyServer, busy);
                Restart();
                page = (AudioRecorderPage)CurrentPage;
                WaitForList();
                Assert.Contains("Un appareil est déjà connecté à ce poste", Info(page));
            }
        }

        [Fact]
        public void Lost_ShowsRetry_AndRetryConnectsOnceTheWorkstationIsBack()
        {
            var poste = Poste("POSTE-1");
            var server = StartVocalDirect(poste);
            var page = StartConnected(server, poste);
            // Waits for the connection attempt to finish, so the loss comes after it and not
            // during it.
            WaitUntil(() => Log.Contains("ConnectPelteMex() : Fin de l'exécution. Return : True"), "connection attempt ended");

            // Stopping the server drops the link; the banner shows the loss together with a retry
            // button.
            server.Stop();
            WaitUntil(() => Get<Label>(page, "InfoLabel").Text.StartsWith("La connexion à VocalDirect a été perdue.") && Get<View>(page, "InfoRetryButton").IsVisible
                            && Get<View>(page, "InfoFrame").IsVisible, "connection lost shown");

            server.Start();
            // Releasing the retry button is enough to start the retry.
            OnMain(() => ((IButtonController)Get<Element>(page, "InfoRetryButton")).SendReleased());
            WaitUntilConnected(page, "POSTE-1");
        }

        [Fact]
        public void WorkstationThenProxyLost_RetryListensToTheNewProxyLink()
        {
            var poste = Poste("POSTE-1");
            var server = StartVocalDirect(poste);
            var page = StartConnected(server, poste);
            WaitUntil(() => Log.Contains("ConnectPelteMex() : Fin de l'exécution. Return : True"), "connection attempt ended");

            // The workstation is lost first and the server second, so the banner moves from the
            // workstation loss to "Connexion au serveur perdue.".
            poste.Stop();
            WaitUntil(() => Info(page).StartsWith("La connexion à VocalDirect a été perdue."), "workstation lost shown");
            server.Stop();
            WaitUntil(() => Info(page) == "Connexion au serveur perdue." && Get<View>(page, "InfoRetryButton").IsVisible, "proxy lost shown");

            server.Start();
            // Only log text written after the retry counts, so a list event from the first proxy
            // link cannot satisfy the wait.
            var before = Log.Length;
            OnMain(() => ((IButtonController)Get<Element>(page, "InfoRetryButton")).SendReleased());
            WaitUntilConnected(page, "POSTE-1");
            // The new proxy link's list reaches the app.
            WaitUntil(() => Log.Substring(before).Contains("EVENT : VsDatingClient_ListChanged"), "the new proxy link's list handled");
        }

        [Fact]
        public void PushToTalk_AudioServerRefusing_ShowsTheFailure_AndTheMicrophoneStaysOff()
        {
            var poste = Poste("POSTE-1", pushToTalk: true);
            var server = StartVocalDirect(poste);
            var site = SiteOf(server, "Cabinet", "bob");
            // Nothing listens on this free port, so opening the audio stream fails.
            site.AudioPort = FreePort();
            SaveSiteAndComputer(server, poste);
            // Saved after SaveSiteAndComputer, so the start reads the site with the changed audio
            // port.
            SaveSites(site);
            Start();
            var page = (AudioRecorderPage)CurrentPage;
            WaitUntilConnected(page, "POSTE-1");

            // In push-to-talk, pressing record tries the audio link and the failure comes up as an
            // alert.
            Press(page, "RecordButton");
            var alert = WaitForAlert();
            Assert.Equal(("Echec de l'enregistrement", "Impossible d'établir la connexion avec le serveur"), (alert.Title, alert.Message));
            Release(page, "RecordButton");
            // After the release the page is back in "Pause" and the microphone recorder is not
            // running.
            WaitUntil(() => State(page) == "Pause" && !DependencyService.Get<IAudioStreamRecorder>().IsRecording, "paused, the microphone off");
        }

        [Fact]
        public void AnotherSite_DropsTheLinks_AndConnectsThroughTheNewSite()
        {
            var first = Poste("POSTE-1");
            var firstServer = StartVocalDirect(first);
            var second = Poste("POSTE-2");
            var other = SiteOf(StartVocalDirect(second), "Clinique", "bob");
            // The second site, on its own server, is saved inactive, so the start connects through
            // the first site.
            other.IsActive = false;
            SaveSiteAndComputer(firstServer, first);
            SaveSites(SiteOf(firstServer, "Cabinet", "bob"), other);
            Start();
            var page = (AudioRecorderPage)CurrentPage;
            WaitUntilConnected(page, "POSTE-1");

            // Choosing the other site in the flyout clears the default workstation, drops the
            // audio command link and disconnects the first workstation.
            TapFlyout("Clinique (bob)");
            var list = WaitForList();
            // The list now comes from the new site's server.
            Assert.Equal("POSTE-2", list.ComputersCollection[0].VocalDirectPcName);
            Assert.Null(App.DefaultComputer);
            Assert.Contains("DisconnectVSAudioCommand()", Log);
            WaitUntil(() => Log.Contains("POSTE-1 : téléphone déconnecté"), "the first workstation dropped");
            // Choosing from the new list connects the same Microphone page to the second
            // workstation.
            OnMain(() => list.ComputerTapped.Execute(list.ComputersCollection[0]));
            WaitUntilConnected(page, "POSTE-2");
        }
    }
}
