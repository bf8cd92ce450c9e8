/*
 * Drives an audio recorder page: it reacts to messages about recorder peaks, recording failures,
 * command state changes, notifications and refused connections, and turns each into visible state
 * on the screen. LoadMessagingCenter subscribes the handlers when the page appears, and
 * OnDisappearing removes the same seven subscriptions, so the handlers run only while the page is
 * shown. The StateChanged handler maps each action value to a mode method. Each mode method sets
 * the enabled state and theme colours of the transport buttons, the info overlay and the time
 * labels. Button Released handlers start the matching audio command on the thread pool without
 * waiting, and the setters meant for non-UI callers go through Device.BeginInvokeOnMainThread.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using PelteMex.Classes.Helpers;
using BridaLor;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static PelteMex.Classes.VSAudioCommand;
using static PelteMex.Classes.VSToolTip;
using BG = PelteMex.BG;

namespace PelteMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioRecorderPage : ContentPage
    {

        #region .pointEntréeXaml
        // Remettre à la racine pour point d'entrée Xaml
        public string SelectedComputerId { set => SetComputerId(value);
        }

        public AudioRecorderPage()
        {
            // InitializeComponent creates the controls declared in XAML, such as ErrorLabel,
            // InfosBox and the transport buttons; every method below touches these fields, so
            // nothing may use them before this call returns.
            InitializeComponent();
        }
        #endregion

        #region .pointEntréePage
        protected override void OnAppearing()
        {
            // Subscribing happens here, before the base call raises the Appearing event.
            OnAppeared();
            base.OnAppearing();
        }

        private void OnAppeared()
        {

            G.WriteAppLog("AudioRecorderPage", "OnAppeared", "Start");

            // Each appearance registers all handlers again; LoadMessagingCenter removes any
            // earlier registration first, so appearing twice does not double them.
            LoadMessagingCenter();

            G.WriteAppLog("AudioRecorderPage", "OnAppeared", "Stop");
        }

        protected override void OnDisappearing()
        {
            // A hidden page no longer reacts to messages; OnAppearing subscribes again.
            MessagingCenter.Unsubscribe<object, int>(this, "AudioPeakChanged");
            // The message names and argument types here must match those in LoadMessagingCenter
            // exactly, because MessagingCenter keys a subscription by subscriber, message name and
            // argument types; a mismatch would leave that handler subscribed.
            MessagingCenter.Unsubscribe<object>(this, "RecordFailed");
            MessagingCenter.Unsubscribe<object, PelteMexActionsObj>(this, "StateChanged");
            MessagingCenter.Unsubscribe<object>(this, "Notification");
            MessagingCenter.Unsubscribe<object, string>(this, "ConnectionLost");
            MessagingCenter.Unsubscribe<object, ConnectionRefusedState>(this, "ConnectionRefused");
            MessagingCenter.Unsubscribe<object>(this, "DatingConnectionLost");
            base.OnDisappearing();
        }
        #endregion

        #region .Gestion messenging V Center
        /// <summary>
        /// Wires this page to the messages sent by the recorder and the computer link. The page is
        /// registered as subscriber until it disappears: OnDisappearing unsubscribes.
        /// </summary>
        private void LoadMessagingCenter()
        {
            // Removing before adding keeps at most one subscription of this page per message:
            // MessagingCenter keeps every Subscribe call, so without the Unsubscribe a second
            // appearance would make each message run its handler twice.
            MessagingCenter.Unsubscribe<object, int>(this, "AudioPeakChanged");
            MessagingCenter.Subscribe<object, int>(this, "AudioPeakChanged", VsAudioRecorder_OnAudioPeakChanged);

            MessagingCenter.Unsubscribe<object>(this, "RecordFailed");
            MessagingCenter.Subscribe<object>(this, "RecordFailed", sender => VSAudioRecorder_RecordFailed());

            MessagingCenter.Unsubscribe<object, PelteMexActionsObj>(this, "StateChanged");
            // The lambdas drop the sender and pass on only the payload, so each handler takes just
            // the value it uses.
            MessagingCenter.Subscribe<object, PelteMexActionsObj>(this, "StateChanged", (sender, actionsObj) => VsAudioCommand_StateChanged(actionsObj));

            MessagingCenter.Unsubscribe<object>(this, "Notification");
            // Notification carries no payload; its handler reads the notification object from
            // VsAudioCommand instead.
            MessagingCenter.Subscribe<object>(this, "Notification", sender => VsAudioCommand_Nonification());

            MessagingCenter.Unsubscribe<object, string>(this, "ConnectionLost");
            MessagingCenter.Subscribe<object, string>(this, "ConnectionLost", (sender, reason) => VsAudioCommand_ConnectionLost(reason));

            MessagingCenter.Unsubscribe<object, ConnectionRefusedState>(this, "ConnectionRefused");
            // The refused state travels as the message argument and ends up as the text passed to
            // the message page.
            MessagingCenter.Subscribe<object, ConnectionRefusedState>(this, "ConnectionRefused", (sender, state) => VsAudioCommand_ConnectionRefused(state));

            MessagingCenter.Unsubscribe<object>(this, "DatingConnectionLost");
            MessagingCenter.Subscribe<object>(this, "DatingConnectionLost", sender => VSDatingClient_ConnectionLost());
        }

        private void VsAudioRecorder_OnAudioPeakChanged(object sender, int e)
        {
            G.WriteAppLog("AudioRecorderPage", "VsAudioRecorder_OnAudioPeakChanged", "Start");

            // The int argument e is not used; the handler reads VsAudioRecorder.CurrentPeak when
            // it runs, so a burst of messages all show the latest peak rather than the value each
            // one carried.
            SetVueMeterValue(VsAudioRecorder.CurrentPeak);
            GC.Collect();
            G.WriteAppLog("AudioRecorderPage", "VsAudioRecorder_OnAudioPeakChanged", "Stop");


        }

        private void VSAudioRecorder_RecordFailed()
        {
            G.WriteAppLog("AudioRecorderPage", "VSAudioRecorder_RecordFailed", "Start");
            // The tooltip uses the default 2000 ms duration of ShowToolTip.
            ShowToolTip("Échec d'enregistrement...");
            G.WriteAppLog("AudioRecorderPage", "VSAudioRecorder_RecordFailed", "Stop");
        }

        private void VsAudioCommand_StateChanged(PelteMexActionsObj pelteMexActionsObj)
        {
            G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_StateChanged", "Start");
            PelteMexActions pelteMexAction = pelteMexActionsObj.PelteMexAction;
            // Every action is ignored while virtualMikeWebDictation is not loaded, so a state
            // change that arrives earlier leaves the page as it was.
            if (virtualMikeWebDictation.IsLoaded)
            {
                G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_StateChanged", "VirtualMikeWebDiction Is Loaded");
                // The cases write ErrorLabel and the buttons directly, without
                // BeginInvokeOnMainThread, so this handler relies on StateChanged being sent from
                // the UI thread.
                switch (pelteMexAction)
                {
                    case PelteMexActions.LoggedOffOk:
                    // Both log-on and log-off confirmations only hide the error label; the mode
                    // and buttons stay as they were.
                    case PelteMexActions.LoggedOnOk:
                        // message d'erreur
                        ErrorLabel.IsVisible = false;
                        break;
                    case PelteMexActions.MikeLoggedOff:
                        // on attend un ordre 
                        ErrorLabel.Text = "Menu principal, attention vous êtes en \nmode déconnecté sur un collègue !";
                        ErrorLabel.IsVisible = true;
                        ErrorLabel.TextColor = Color.Red;

                        // LoggedOffMode hides the controls and then opens ComputersPage after a
                        // 500 ms delay, so the red message is on screen only briefly before
                        // navigation.
                        LoggedOffMode();

                        break;
                    case PelteMexActions.MikeLoggedOn:
                        // message d'erreur
                        ErrorLabel.IsVisible = false;

                        // InitialMode(true) hides the overlay and enables rewind, forward and
                        // play, with the multi-record button disabled.
                        InitialMode(true);
                        break;
                    case PelteMexActions.WActive:
                        // message d'erreur
                        ErrorLabel.IsVisible = false;
                        ActiveMode();

                        break;
                    case PelteMexActions.WInactive:
                        // InactiveMode disables rewind, forward and play; the text below depends
                        // on the scenario: InstructTowork and OverwriteTowork each get their own
                        // hint, and any other value gets the generic line.
                        InactiveMode();

                        // message d'erreur
                        ErrorLabel.Text = G.VSAlertViewModel.DatingCommandScenario switch
                        {
                            DictationScenarioStep.InstructTowork => "Pour travailler sur des instructions\nil faut être dans le modèle !",
                            DictationScenarioStep.OverwriteTowork => "Pour travailler sur des remplacements ou ajoutages\nil faut être dans le modèle !",
                            _ => "Dictée de la frappe de chien!",
                        };
                        ErrorLabel.IsVisible = true;
                        ErrorLabel.TextColor = Color.Red;

                        GC.Collect();
                        break;
                    case PelteMexActions.MikeIdle:
                        // When StrDatingResult is null, the label reads "Aie:Erreur." followed by
                        // the lock hint on a second line; otherwise the result text takes the
                        // place of Erreur.
                        ErrorLabel.Text = $"Aie:{pelteMexActionsObj.StrDatingResult ?? "Erreur"}.\nVerrouille le téléphone et recommence !";
                        ErrorLabel.IsVisible = true;
                        ErrorLabel.TextColor = Color.Red;
                        break;
                    case PelteMexActions.MikeConnecting:

                        ErrorLabel.IsVisible = false;
                        // A connecting action shows the info overlay together with the controls.
                        ConnectingMode();

                        break;
                    case PelteMexActions.WStartRecording:

                        ErrorLabel.IsVisible = false;

                        // RecordingMode switches to the VU-meter layout and enables record,
                        // multi-record, rewind and play, with forward disabled.
                        RecordingMode();

                        break;
                    case PelteMexActions.WPauseRecording:

                        ErrorLabel.IsVisible = false;

                        // RecordingPauseMode keeps the same buttons enabled as recording but does
                        // not change the animation state or the dictation layout, so the VU-meter
                        // stays as recording left it.
                        RecordingPauseMode();

                        break;
                    case PelteMexActions.WPlaying:

                        ErrorLabel.IsVisible = false;

                        // PlayingMode stops the VU-meter animation and enables rewind, forward and
                        // play, with the multi-record button disabled.
                        PlayingMode();

                        break;
                    case PelteMexActions.WRewind:

                        ErrorLabel.IsVisible = false;

                        // Rewinding only hides the overlay and sets a low animation state; the
                        // buttons keep the state of the previous mode.
                        RewindingMode();

                        break;
                    case PelteMexActions.WStop:

                        ErrorLabel.IsVisible = false;

                        // WStop leads to the same screen as MikeLoggedOn.
                        InitialMode(true);

                        break;
                    case PelteMexActions.WDisconnect:

                        // WDisconnect leaves the page unchanged; listing it keeps it out of the
                        // default branch, which would beep and show the unknown-state text.
                        break;
                    case PelteMexActions.WReplayBegin:
                        // on envoi un tooltip rouge
                        ShowToolTip("Lecture au début");
                        break;
                    case PelteMexActions.WReplayEnd:
                        // on envoi un tooltip rouge
                        ShowToolTip("Lecture à la fin");
                        break;
                    case PelteMexActions.MikeReplayBegin:
                        ShowToolTip("Début de message dicté");
                        break;
                    case PelteMexActions.MikeReplayEnd:
                        // on envoi un tooltip rouge
                        ShowToolTip("Fin de message dicté");
                        break;
                    case PelteMexActions.WReRecord:
                        // changement frappe en insertion/overwrite
                        IsInDictationMode(false);

                        // WReRecord, WInsert and WOverwrite all end in RecordingMode, which itself
                        // also calls IsInDictationMode(false), so these three cases produce the
                        // same screen.
                        RecordingMode();

                        break;
                    case PelteMexActions.WInsert:
                        // changement frappe en insertion/overwrite
                        IsInDictationMode(false);

                        RecordingMode();

                        break;
                    case PelteMexActions.WOverwrite:
                        // changement frappe en insertion/overwrite
                        IsInDictationMode(false);

                        RecordingMode();

                        break;

                    case PelteMexActions.WSendOk:
                        // on envoi un tooltip vert
                        ShowToolTip("Dictée OK", 1000);
                        break;
                    case PelteMexActions.WSendAgainOk:
                        // on envoi un tooltip vert
                        ShowToolTip("Instruction OK", 1000);
                        break;

                    case PelteMexActions.MikeSendOk:

                        // Pour ne pas vider la page courante
                        if (G.VSWorkFlowManager != null)
                            _ = Task.Run(async delegate
                                { await G.VSWorkFlowManager.VSManage(); });

                        // message d'erreur
                        ErrorLabel.IsVisible = false;

                        // False here leaves the info overlay shown, unlike WStop and MikeLoggedOn;
                        // the workflow task started above runs on the thread pool and is not
                        // awaited, so this line does not wait for it.
                        InitialMode(false);
                        break;
                    default:
                        // Any action value without its own case beeps and shows a red
                        // unknown-state message, and the current mode is left unchanged.
                        NA.Beep("VsAudioCommand_StateChanged");
                        ErrorLabel.Text = "État inconnu ???";
                        ErrorLabel.IsVisible = true;
                        ErrorLabel.TextColor = Color.Red;
                        // On sait pas c'est quoi
                        break;
                }
            }
            G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_StateChanged", "Stop");
        }

        private void VsAudioCommand_Nonification()
        {
            G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_Nonification", "Start");
            if (virtualMikeWebDictation.IsLoaded)
            {
                // The details come from NoticationObj as it is at the moment the handler runs, not
                // from the message itself.
                INotificationObj notification = G.VsAudioCommand.NoticationObj;
                G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_Nonification", "Receive Notification :" +notification.Message);
                switch (notification.Action)
                {
                    case NotificationActions.beeep_tooltip:
                        // Durations by action: beeep_tooltip 2000 ms, tooltip 5000 ms,
                        // ContextNavigation 2000 ms.
                        ShowToolTip(notification.Message, 2000);
                        break;
                    case NotificationActions.tooltip:
                        ShowToolTip(notification.Message, 5000);
                        break;
                    case NotificationActions.ContextNavigation:
                        // The web view is aligned to the start and expanded only when the
                        // dictation activity equals _wasActiv; the tooltip shows in either case.
                        if( G.IsPelteMexDictationActive == BG.PelteMexDictationActivity._wasActiv ) 
                            virtualMikeWebDictation.HorizontalOptions = LayoutOptions.StartAndExpand;
                        ShowToolTip(notification.Message, 2000);
                        break;
                    default:
                        // Unknown notification actions beep and show nothing.
                        NA.Beep("VsAudioCommand_Nonification");
                        break;
                }
           }
            G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_Nonification", "Stop");

        }

        private void VsAudioCommand_ConnectionLost(string reason)
        {
        }

        private void VsAudioCommand_ConnectionRefused(ConnectionRefusedState connectionRefusedState)
        {
            G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_ConnectionRefused", "Start");
            if (virtualMikeWebDictation.IsLoaded)
            {
                G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_ConnectionRefused", "Décision");

                // The refused state is turned into text by string interpolation and passed as the
                // Message argument; nothing happens while the web view is not loaded.
                G.navigTo("MessagePage", "Message", $"{connectionRefusedState}");                               
            }
            G.WriteAppLog("AudioRecorderPage", "VsAudioCommand_ConnectionRefused", "Stop");
        }

        private void VSDatingClient_ConnectionLost()
        {
        }
        #endregion

        #region .Gestion des pages
        /// <summary>
        /// Va sur la page des ordinateurs avec effet (pour laisser au temps au InitialMode de se faire avant)
        /// </summary>
        private async void PushAsyncComputersPage()
        {
            try
            {
                // Being async void, callers such as LoggedOffMode and the retry button return at
                // once; the catch is the only place where a failure of the delay or the push can
                // be handled, and it beeps instead of letting the exception escape.
                await System.Threading.Tasks.Task.Delay(500);
                // Each call builds a new ComputersPage, so two calls push two pages.
                await G.Navigation.PushAsync(new ComputersPage());
            }
            catch
            {
                NA.Beep("AudioRecorderPage", "PushAsyncComputersPage");
            }

        }
        #endregion

        #region .Gestion tooltip

        private void ShowToolTip(string message, int delayInMilliseconds = 2000)
        {
                // All tooltips of the page go through here, so the 2000 ms default applies to
                // every call that omits the second argument.
                G.DisplenseToolTip(message, delayInMilliseconds);
        }

        #endregion

        #region .Gestion Infos overlay

        // Affichage du overlay d'infos
        private void ShowInfosOverlay(bool show)
        {
            // Only the visibility of InfosBox changes here; the glyph, text, spinner and retry
            // button keep whatever the SetInfosOverlayProperties overloads last set.
            InfosBox.IsVisible = show;
        }

        // Appelé en dehors du thread du UI thread
        private void SetInfosOverlayProperties(string iconGlyph, Color lightGlyphColor, Color darkGlyphColor, string text, bool retryBoutonVisible = false)
        {
            // The theme is read on the calling thread before dispatch, so the colour matches the
            // theme at call time even if the lambda runs later.
            Color glyphColor = G.IsInLightTheme ? lightGlyphColor : darkGlyphColor;
            Device.BeginInvokeOnMainThread(() =>
            {
                InfosBoxGlyph.Glyph = iconGlyph;
                InfosBoxGlyph.Color = glyphColor;
                InfosBoxInfoLabel.Text = text;
                InfosBoxGlyph.IsVisible = true;
                // The spinner and the retry button are mutually exclusive: retry false shows the
                // spinner, and retry true shows the retry button instead.
                InfosBoxActivityIndicator.IsVisible = !retryBoutonVisible;
                InfosRetryButton.IsVisible = retryBoutonVisible;
                InfosBoxInfoLabel.IsVisible = true;
            });
        }

        // Appelé en dehors du thread du UI thread
        private void SetInfosOverlayProperties(string iconGlyph, Color glyphColor, string text, bool retryBoutonVisible = false)
        {
            // Same as the overload above, but with one colour for both themes.
            Device.BeginInvokeOnMainThread(() =>
            {
                InfosBoxGlyph.Glyph = iconGlyph;
                InfosBoxGlyph.Color = glyphColor;
                InfosBoxInfoLabel.Text = text;
                InfosBoxGlyph.IsVisible = true;
                InfosBoxActivityIndicator.IsVisible = !retryBoutonVisible;
                InfosRetryButton.IsVisible = retryBoutonVisible;
                InfosBoxInfoLabel.IsVisible = true;
            });
        }

        // Appelé en dehors du thread du UI thread
        private void SetInfosOverlayProperties(string text, bool retryBoutonVisible = false)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                InfosBoxInfoLabel.Text = text;
                // This text-only form hides the glyph and also starts or stops the spinner through
                // IsRunning, which the glyph overloads leave untouched.
                InfosBoxGlyph.IsVisible = false;
                InfosBoxActivityIndicator.IsVisible = !retryBoutonVisible;
                InfosBoxActivityIndicator.IsRunning = !retryBoutonVisible;
                InfosRetryButton.IsVisible = retryBoutonVisible;
                InfosBoxInfoLabel.IsVisible = true;
            });
        }
        #endregion

        /// <summary>
        /// Passing the peak value to VU-meter in UI thread
        /// </summary>
        /// <param name="value">audio peak value</param>
        private void SetVueMeterValue(double value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Each peak update sets the animation state to low before setting the value, so a
                // high or medium state set by a mode is replaced on the first peak that arrives.
                AnimationState = EAnimationState.AnimationNeededLow; //VU_meter animation
                VueMeterViewHorizontal.AnimationValue = value;
            });
        }

        /// <summary>
        /// Passing the time value to time label in UI thread
        /// </summary>
        /// <param name="position">audio position in milliseconds</param>
        /// <param name="duration">audio length in milliseconds</param>
        private void SetAudioTime(long position, long duration)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AudioPosition = position;
                AudioLength = duration;
                // For example, position 65432 and duration 125000 give remaining 59568, shown as
                // 01:05.432, 02:05.000 and 00:59.568; the mm format shows only the minutes
                // component, so 3700000 ms (1 h 1 min 40 s) displays as 01:40.000.
                AudioRemaining = duration - position;
                AudioPositionLabel.Text = TimeSpan.FromMilliseconds(position).ToString(@"mm\:ss\.fff");
                AudioLengthLabel.Text = TimeSpan.FromMilliseconds(duration).ToString(@"mm\:ss\.fff");
                AudioRemainingLabel.Text = TimeSpan.FromMilliseconds(duration - position).ToString(@"mm\:ss\.fff");
            });
        }

        /// <summary>
        /// Passing the position value to time label and slider in UI thread when finishing drag with the slider
        /// </summary>
        /// <param name="position">audio position in milliseconds</param>
        private void SetAudioPosition(long position)
        {
            // There is no dispatch here, so callers must already be on the UI thread.
            Position = position;
            PositionLabel.Text = TimeSpan.FromMilliseconds(position).ToString(@"mm\:ss\.fff");
            AudioSlider.Value = position;
        }

        #region .Gestion mode enregistrement audio
        /// <summary>
        /// Shows or hides the controls; the info box is left to ShowInfosOverlay, so a mode that
        /// calls this after ShowInfosOverlay keeps its overlay choice.
        /// </summary>
        void ControlMode(bool show)
        {
            ControlLayout.IsVisible = show;
        }

        void InitialMode(bool hideInfoOverlay = true)
        {
            // Takes the inverse of the flag, so the default true hides the overlay.
            ShowInfosOverlay(!hideInfoOverlay);
            // ControlMode never touches the overlay, so the overlay and the controls are set
            // independently in every mode.
            ControlMode(true);
            MultiRecordButton.IsEnabled = false;
            // SetAppThemeColor gives Gray in the light theme and the dark multi-record colour
            // otherwise; the same pattern with #F7F7F7 marks the enabled main buttons below.
            MultiRecordButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.Gray, G.DarkColor_MultiRecordButtonColor);

            RewindButton.IsEnabled = true;
            RewindButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);
            ForwardButton.IsEnabled = true;
            ForwardButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);
            PlayPauseButton.IsEnabled = true;
            PlayPauseButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);

            TimeStartLabel.TextColor = Color.Gray;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Gray;
            Label roulez = InfosBoxInfoLabel;

            // The overlay label's current text is copied into M.NoMic each time the initial screen
            // is set.
            M.NoMic.Text = roulez.Text;
        }

        void ConnectingMode()
        {
            ShowInfosOverlay(true);
            ControlMode(true);
            // Only the multi-record button is disabled; rewind, forward and play keep the state
            // the previous mode gave them.
            MultiRecordButton.IsEnabled = false;

            TimeStartLabel.TextColor = Color.Gray;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Gray;
            Label roulez = InfosBoxInfoLabel;
            M.NoMic.Text = roulez.Text;
        }

        void LoggedOffMode()
        {
            // The method returns as soon as the delayed push to ComputersPage has started, without
            // awaiting it.
            ShowInfosOverlay(false);
            ControlMode(false);

            ControlLayout.IsVisible = false;

            PushAsyncComputersPage();


        }

        void InactiveMode()
        {
            ShowInfosOverlay(false);
            ControlMode(true);
            // Inactive differs from InitialMode by disabling rewind, forward and play and drawing
            // them LightGray; the overlay is always hidden.
            MultiRecordButton.IsEnabled = false;
            MultiRecordButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.Gray, G.DarkColor_MultiRecordButtonColor);

            RewindButton.IsEnabled = false;
            RewindButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.LightGray, G.DarkColor_MainButtonColor);
            ForwardButton.IsEnabled = false;
            ForwardButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.LightGray, G.DarkColor_MainButtonColor);
            PlayPauseButton.IsEnabled = false;
            PlayPauseButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.LightGray, G.DarkColor_MainButtonColor);

            TimeStartLabel.TextColor = Color.Gray;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Gray;
        }

        void ActiveMode()
        {
            // ActiveMode sets the same buttons as InitialMode(true) but does not copy the overlay
            // text to M.NoMic.
            ShowInfosOverlay(false);

            ControlMode(true);
            MultiRecordButton.IsEnabled = false;
            MultiRecordButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.Gray, G.DarkColor_MultiRecordButtonColor);

            RewindButton.IsEnabled = true;
            RewindButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);
            ForwardButton.IsEnabled = true;
            ForwardButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);
            PlayPauseButton.IsEnabled = true;
            PlayPauseButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);

            TimeStartLabel.TextColor = Color.Gray;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Gray;
        }


        void IsInDictationMode(bool value)
        {
            // False is the recording layout (VU-meter and chrono shown, time labels hidden); true
            // is the playback layout with the opposite visibility.
            if (!value)
            {
                TimeStartLabel.IsVisible = false;
                TimeFinishLabel.IsVisible = false;
                TimePositionLabel.IsVisible = false;
                VueMeterViewHorizontal.IsVisible = true;
                chronoLayout.IsVisible = true;
            }
            else
            {
                TimeStartLabel.IsVisible = true;
                TimeFinishLabel.IsVisible = true;
                TimePositionLabel.IsVisible = true;
                VueMeterViewHorizontal.IsVisible = false;
                chronoLayout.IsVisible = false;
            }
        }

        [Obsolete("Code déplacé et pris en charge directement dans les cas d'enregistrement/lecture/pause")]
        void IsWorkFlowDictation(bool value)
        {
        }


        void RecordingAskedMode()
        {
            ShowInfosOverlay(false);
            // Unlike RecordingMode, this sets a high animation state and disables rewind, forward
            // and play.
            AnimationState = EAnimationState.AnimationNeededHigh; // VU_meter animation
            MultiRecordButton.IsEnabled = false;
            ControlMode(true);
            MultiRecordButton.IsEnabled = false;
            MultiRecordButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.Gray,G.DarkColor_MultiRecordButtonColor);

            RewindButton.IsEnabled = false;
            RewindButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.LightGray, G.DarkColor_MainButtonColor);
            ForwardButton.IsEnabled = false;
            ForwardButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.LightGray, G.DarkColor_MainButtonColor);
            PlayPauseButton.IsEnabled = false;
            PlayPauseButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.LightGray, G.DarkColor_MainButtonColor);

            TimeStartLabel.TextColor = Color.Gray;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Gray;
            TimeStartLabel.Text = "";
            TimePositionLabel.Text = "";

        }

        void RecordingMode()
        {
            ShowInfosOverlay(false);
            // VuMeter animation
            if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version < new Version(9, 0))
            {
                AnimationState = EAnimationState.AnimationNeededMedium;
            }
            else
            {
                AnimationState = EAnimationState.AnimationNeededLow;
            }
            IsInDictationMode(false);

            RecordButton.IsEnabled = true;
            MultiRecordButton.IsEnabled = true;
            MultiRecordButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#7E57C2"), G.DarkColor_MultiRecordButtonColor);

            RewindButton.IsEnabled = true;
            RewindButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);
            ForwardButton.IsEnabled = false;
            ForwardButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.LightGray, G.DarkColor_MainButtonColor);
            PlayPauseButton.IsEnabled = true;
            PlayPauseButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);

            TimeStartLabel.TextColor = Color.Gray;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Gray;
            TimeStartLabel.Text = "";
            // Clearing the start and position texts drops the last playback time;
            // IsInDictationMode(false) has already hidden these labels.
            TimePositionLabel.Text = "";


        }


        void PauseAskedMode()
        {
            ShowInfosOverlay(false);
            MultiRecordButton.IsEnabled = false;
            ControlMode(true);
            MultiRecordButton.IsEnabled = false;
            MultiRecordButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.Gray, G.DarkColor_MultiRecordButtonColor);

            RewindButton.IsEnabled = false;
            // In pause-asked mode every button is disabled, with rewind and play drawn in Gray
            // rather than LightGray.
            RewindButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.Gray, G.DarkColor_MainButtonColor);
            ForwardButton.IsEnabled = false;
            ForwardButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.LightGray, G.DarkColor_MainButtonColor);
            PlayPauseButton.IsEnabled = false;
            PlayPauseButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.Gray, G.DarkColor_MainButtonColor);

            TimeStartLabel.TextColor = Color.Gray;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Gray;

        }

        void RecordingPauseMode()
        {
            // This mode does not call ControlMode, so the controls keep the visibility they had
            // before.
            ShowInfosOverlay(false);
            RecordButton.IsEnabled = true;
            MultiRecordButton.IsEnabled = true;
            // #BF7E57C2 is the recording purple with an alpha byte of BF, so the paused button is
            // drawn partly transparent.
            MultiRecordButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#BF7E57C2"), G.DarkColor_MultiRecordButtonColor);

            RewindButton.IsEnabled = true;
            RewindButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);
            ForwardButton.IsEnabled = false;
            ForwardButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.Gray, G.DarkColor_MainButtonColor);
            PlayPauseButton.IsEnabled = true;
            PlayPauseButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);

            TimeStartLabel.TextColor = Color.Gray;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Gray;


        }


        void PlayingMode()
        {
            ShowInfosOverlay(false);
            AnimationState = EAnimationState.AnimationStopNeeded;
            MultiRecordButton.IsEnabled = false;
            ControlMode(true);
            MultiRecordButton.IsEnabled = false;
            MultiRecordButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#7E57C2"), G.DarkColor_MultiRecordButtonColor);

            RewindButton.IsEnabled = true;
            RewindButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);
            ForwardButton.IsEnabled = true;
            ForwardButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);
            PlayPauseButton.IsEnabled = true;
            PlayPauseButton.SetAppThemeColor(Frame.BackgroundColorProperty, Color.FromHex("#F7F7F7"), G.DarkColor_MainButtonColor);

            // Among these modes, playback is the only one that draws the start and finish time
            // labels in black.
            TimeStartLabel.TextColor = Color.Black;
            TimePositionLabel.TextColor = Color.Black;
            TimeFinishLabel.TextColor = Color.Black;

        }

        void FastForwardingMode()
        {
            ShowInfosOverlay(false);
            // The peak is read and written to the meter directly, so this must run on the UI
            // thread, unlike SetVueMeterValue, which dispatches.
            VueMeterViewHorizontal.AnimationValue = VsAudioRecorder.CurrentPeak;
            AnimationState = EAnimationState.AnimationNeededLow;
        }

        void RewindingMode()
        {
            ShowInfosOverlay(false);
            AnimationState = EAnimationState.AnimationNeededLow;
        }

        void DictationMode()
        {
            ShowInfosOverlay(false);
            // This and the three mode methods below all enable the microphone button and hide both
            // the overlay and the controls; their bodies are the same.
            MicroButton.IsEnabled = true;
            ControlMode(false);

        }

        void InstructionMode()
        {
            ShowInfosOverlay(false);
            MicroButton.IsEnabled = true;
            ControlMode(false);
        }

        void InsertionMode()
        {
            ShowInfosOverlay(false);
            MicroButton.IsEnabled = true;
            ControlMode(false);
        }

        void OverwriteMode()
        {
            ShowInfosOverlay(false);
            MicroButton.IsEnabled = true;
            ControlMode(false);
        }

        #endregion

        #region .Events
        private void InfoRetryButton_Released(object sender, EventArgs e)
        {
            // Retry goes to the computers page after the same 500 ms delay, whatever the overlay
            // showed.
            PushAsyncComputersPage();
        }

        private void DeleteButton_Pressed(object sender, EventArgs e)
        {
            // Delete beeps on press; the delete command itself starts only on release.
            NA.Beep("AudioRecorderPage.xmal.cs","DeleteButton_Pressed");
            deleteButton.AnimateButton(true);
        }

        private void DeleteButton_Released(object sender, EventArgs e)
        {
            deleteButton.AnimateButton(false);
            // Task.Run moves the command off the UI thread, and the discarded task is not awaited,
            // so the handler returns at once; the other Released handlers use the same pattern.
            _ = Task.Run(async delegate { await G.VsAudioCommand.Delete(); });

        }

        private void NewSendButton_Pressed(object sender, EventArgs e)
        {
            newSendButton.AnimateButton(true);
        }

        private void NewSendButton_Released(object sender, EventArgs e)
        {
            newSendButton.AnimateButton(false);
            // Nothing happens unless the dictation activity is not _wasBackHome and
            // IsMicroOverflow returns false; even then the workflow runs only when the
            // communicator behaviour is WorkFlow.
            if (G.IsPelteMexDictationActive !=BG.PelteMexDictationActivity._wasBackHome && ! G.IsMicroOverflow())
            {
                G.WriteAppLog("AudioRecorderPage", "NewSendButton_Released", "Application active and peltemex not in BackHome, start action");

                if (G.VSDevice.CommunicatorBehavior == CommunicatorBehaviors.WorkFlow)
                {
                    _ = Task.Run(async delegate
                    { await G.VSWorkFlowManager.VSManage(); });
                }

            }
        }

        private void RecordButton_Pressed(object sender, EventArgs e)
        {
            recordButton.AnimateButton(true);
        }

        private void RecordButton_Released(object sender, EventArgs e)
        {
            recordButton.AnimateButton(false);
            _ = Task.Run(async delegate { await G.VsAudioCommand.Record(); });
        }

        private void RewindButton_Pressed(object sender, EventArgs e)
        {
            rewindButton.AnimateButton(true);
        }

        private void RewindButton_Released(object sender, EventArgs e)
        {
            rewindButton.AnimateButton(false);
            _ = Task.Run(async delegate { await G.VsAudioCommand.Rewind(); });
        }

        private void PlayPauseButton_Pressed(object sender, EventArgs e)
        {
            playPauseButton.AnimateButton(true);
        }

        private void PlayPauseButton_Released(object sender, EventArgs e)
        {
            playPauseButton.AnimateButton(false);
            _ = Task.Run(async delegate { await G.VsAudioCommand.PlayPause(); });
        }

        private void ForwardButton_Pressed(object sender, EventArgs e)
        {
            forwardButton.AnimateButton(true);
        }

        private void ForwardButton_Released(object sender, EventArgs e)
        {
            forwardButton.AnimateButton(false);
            _ = Task.Run(async delegate { await G.VsAudioCommand.Forward(); });
        }

        private void InsertOverwriteButton_Pressed(object sender, EventArgs e)
        {
        }

        private void InsertOverwriteButton_Released(object sender, EventArgs e)
        {
            // Pressing this button does nothing; the switch runs on release only.
            _ = Task.Run(async delegate { await G.VsAudioCommand.SwitchInsertOverwrite(); });

        }

        private void InstDictButton_Pressed(object sender, EventArgs e)
        {
        }

        private void InstDictButton_Released(object sender, EventArgs e)
        {
            _ = Task.Run(async delegate { await G.VsAudioCommand.SwitchRecodingCommand(); });

        }

        private void CancelButton_Pressed(object sender, EventArgs e)
        {
            NA.Beep("AudioRecorderPage.xmal.cs", "CancelButton_Pressed");
        }

        private void CancelButton_Released(object sender, EventArgs e)
        {
            cancelButton.AnimateButton(false);
            // Cancel on release sends the same SwitchRecodingCommand as InstDictButton_Released.
            _ = Task.Run(async delegate { await G.VsAudioCommand.SwitchRecodingCommand(); });
        }

        private void AudioSlider_DragCompleted(object sender, EventArgs e)
        {
            G.WriteAppLog("AudioRecorderPage", "AudioSlider_DragCompleted", "Start");
            // Seeking is skipped while recording, so a drag then leaves the audio position
            // unchanged.
            if (!VsAudioRecorder.IsRecording)
            {
                // The cast truncates, so a slider value of 1234.9 becomes position 1234.
                int position = (int)AudioSlider.Value;
                VsAudioRecorder.ChangePosition(position);
            }
            G.WriteAppLog("AudioRecorderPage", "AudioSlider_DragCompleted", "Stop");
            GC.Collect();
        }

        [Obsolete("Risque de bouclage")]
        private void AudioSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            G.WriteAppLog("AudioRecorderPage", "AudioSlider_ValueChanged", "Start");
            // Each value change writes the new value back to Position, PositionLabel and
            // AudioSlider.Value through SetAudioPosition.
            SetAudioPosition((long) e.NewValue);
            G.WriteAppLog("AudioRecorderPage", "AudioSlider_ValueChanged", "Stop");
        }
        #endregion
    }
}
