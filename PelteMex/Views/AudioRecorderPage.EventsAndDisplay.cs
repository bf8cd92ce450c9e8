/*
 * Reacts to events from the VocalDirect command link (state changes, lost or refused connections)
 * and from the dating-proxy link, and holds the helpers that draw the recorder page.
 * VsAudioCommand_StateChanged compares each incoming PelteMexActionsObj with the page's snapshot
 * in pelteMexActionsObj_client, redraws only what differs, then copies the new values into the
 * snapshot, so the comparisons must happen before the copies. Every visible change is posted with
 * Device.BeginInvokeOnMainThread. Some states also open or close the vsAudioTCPClient audio
 * stream. The lost and refused handlers stop that stream, unhook the three command handlers, stop
 * the command client and show the information overlay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using BridaLor;

using PelteMex.Classes;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ZXing.Net.Mobile.Forms;

namespace PelteMex.Views
{
    public partial class AudioRecorderPage : ContentPage
    {
        #region EVENTS

        /// <summary>
        /// Applies one state update from the workstation. A repeated Playing state takes a short
        /// path that only moves the playback clock. Any other update redraws the title, the session
        /// name, the dictation and recording modes and, when the state itself changed, the state
        /// label and button layout.
        /// </summary>
        private void VsAudioCommand_StateChanged(PelteMexActionsObj pelteMexActionsObj)
        {
            // During continuous playback only the position is refreshed. Changes to title, mode or
            // session name that arrive while both the old and new states are Playing are not
            // applied until the state changes.
            if (pelteMexActionsObj.CurrentVocalDirectState == pelteMexActionsObj_client.CurrentVocalDirectState &&
                pelteMexActionsObj.CurrentVocalDirectState == PelteMexActionsObj.VocalDirectStates.Playing)
            {
                if (pelteMexActionsObj.CurrentVocalDirectDictationMode == PelteMexActionsObj.VocalDirectDictationModes.Dictation)
                {
                    // Integer division by 1000 compares whole seconds, so the display is redrawn
                    // at most once per second. For example, 12400 and 12900 both give 12 and
                    // nothing is posted, while 13050 gives 13 and triggers an update.
                    if (pelteMexActionsObj.DictationAudioPosition / 1000 != pelteMexActionsObj_client.DictationAudioPosition / 1000)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetAudioTime(pelteMexActionsObj.DictationAudioPosition, pelteMexActionsObj.DictationAudioLength);
                        });
                    }
                }
                else
                {
                    if (pelteMexActionsObj.InstructionAudioPosition / 1000 != pelteMexActionsObj_client.InstructionAudioPosition / 1000)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetAudioTime(pelteMexActionsObj.InstructionAudioPosition, pelteMexActionsObj.InstructionAudioLength);
                        });
                    }
                }

                // Both positions are stored whatever the mode, so the whole-second comparison
                // always has a fresh baseline on the next Playing update.
                pelteMexActionsObj_client.DictationAudioPosition = pelteMexActionsObj.DictationAudioPosition;
                pelteMexActionsObj_client.InstructionAudioPosition = pelteMexActionsObj.InstructionAudioPosition;
            }
            else
            {
                // The default title is used when not in dictation. A workflow dictation takes its
                // own DictationTitle. Only that case can fall back to "Dictée", because the
                // direct-dictation text is never empty.
                string title = "En attente";
                if (pelteMexActionsObj.IsInDictation)
                {
                    if (!pelteMexActionsObj.IsWorkFlowDictation)
                    {
                        title = "Dictée directe";
                    }
                    else
                    {
                        title = pelteMexActionsObj.DictationTitle;
                    }

                    if (String.IsNullOrEmpty(title))
                    {
                        title = "Dictée";
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    TitleLabel.Text = title;
                });

                // The workstation name is written, and the page title rebuilt, only when the
                // session name reported by the workstation differs from the stored one.
                if (App.DefaultComputer.VocalDirectPcName != pelteMexActionsObj.SessionName)
                {
                    App.DefaultComputer.VocalDirectPcName = pelteMexActionsObj.SessionName;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Title = "Mic. - " + App.DefaultComputer.VocalDirectPcName;
                    });
                }

                // Anything thrown inside this block is caught, so the snapshot copies that follow
                // still run.
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsInDictationMode(pelteMexActionsObj.IsInDictation);
                    });

                    // The mode comparison reads the snapshot before the copy further down, so
                    // DictationMode or InstructionMode is posted only on the update where the mode
                    // switches. The clock is refreshed on every update.
                    if (pelteMexActionsObj.CurrentVocalDirectDictationMode == PelteMexActionsObj.VocalDirectDictationModes.Dictation)
                    {
                        if (pelteMexActionsObj.CurrentVocalDirectDictationMode != pelteMexActionsObj_client.CurrentVocalDirectDictationMode)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DictationMode();
                            });
                        }
                        // While lockAudioPosition is set, these non-Playing updates leave the
                        // slider and labels alone. The Playing short path above does not check
                        // this flag.
                        if (!lockAudioPosition)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetAudioTime(pelteMexActionsObj.DictationAudioPosition, pelteMexActionsObj.DictationAudioLength);
                            });
                        }
                    }
                    else
                    {
                        if (pelteMexActionsObj.CurrentVocalDirectDictationMode != pelteMexActionsObj_client.CurrentVocalDirectDictationMode)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                InstructionMode();
                            });
                        }
                        if (!lockAudioPosition)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetAudioTime(pelteMexActionsObj.InstructionAudioPosition, pelteMexActionsObj.InstructionAudioLength);
                            });
                        }
                    }

                    // This is compared before the snapshot copy below, so InsertionMode or
                    // OverwriteMode runs once per change. Any value other than Insertion is drawn
                    // as overwrite.
                    if (pelteMexActionsObj.CurrentVocalDirectRecMode != pelteMexActionsObj_client.CurrentVocalDirectRecMode)
                    {
                        if (pelteMexActionsObj.CurrentVocalDirectRecMode == PelteMexActionsObj.VocalDirectRecModes.Insertion)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                InsertionMode();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OverwriteMode();
                            });
                        }
                    }
                }
                catch
                {

                }

                // CurrentVocalDirectState is deliberately absent from these copies. It is stored
                // only after the state switch, because the switch needs the old value.
                pelteMexActionsObj_client.IsPushtoTalk = pelteMexActionsObj.IsPushtoTalk;
                pelteMexActionsObj_client.CurrentVocalDirectDictationMode = pelteMexActionsObj.CurrentVocalDirectDictationMode;
                pelteMexActionsObj_client.CurrentVocalDirectRecMode = pelteMexActionsObj.CurrentVocalDirectRecMode;
                pelteMexActionsObj_client.IsInDictation = pelteMexActionsObj.IsInDictation;
                pelteMexActionsObj_client.IsWorkFlowDictation = pelteMexActionsObj.IsWorkFlowDictation;
                pelteMexActionsObj_client.RecognitionType = pelteMexActionsObj.RecognitionType;

                // ControlMode(false) is posted on every update outside ControlMode. It is cheap
                // because ControlMode writes IsVisible only when the value differs.
                if (pelteMexActionsObj.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.ControlMode)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ControlMode(false);
                    });
                }

                // The switch runs only when the state differs from the snapshot, so each state's
                // side effects, such as opening or closing the audio stream, happen once per
                // transition.
                if (pelteMexActionsObj.CurrentVocalDirectState != pelteMexActionsObj_client.CurrentVocalDirectState)
                {
                    switch (pelteMexActionsObj.CurrentVocalDirectState)
                    {
                        // DisconnectPelteMex is called directly on this thread, while the label
                        // and LoggedOffMode are posted, so the disconnect can run before the
                        // display changes.
                        case PelteMexActionsObj.VocalDirectStates.LoggedOff:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Déconnecté";
                                LoggedOffMode();
                            });

                            // Reaching LoggedOff also tears down the connection through
                            // DisconnectPelteMex, using the flag combination passed here.
                            DisconnectPelteMex(false, false, true, true, false);

                            break;
                        case PelteMexActionsObj.VocalDirectStates.Connecting:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Connexion de VocalDirect en cours";
                                ConnectingMode();
                            });

                            break;
                        case PelteMexActionsObj.VocalDirectStates.NotReady:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Pas prêt";
                            });

                            break;
                        case PelteMexActionsObj.VocalDirectStates.InactiveIdle:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Inactif";
                                InactiveMode();
                            });

                            break;
                        case PelteMexActionsObj.VocalDirectStates.ActiveIdle:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "En attente";
                                ActiveMode();
                            });

                            break;
                        case PelteMexActionsObj.VocalDirectStates.RecordingAsked:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Lancement de l'enregistrement";
                                RecordingAskedMode();
                            });

                            // A connect is attempted only when no audio connection is open, the
                            // client reports ready, and it is not already recording. If any of
                            // these fails, the code goes straight to StartRecording on the
                            // existing client.
                            if (!vsAudioTCPClient.IsClientConnected && vsAudioTCPClient.IsReadyForConnection && !vsAudioTCPClient.IsRecording)
                            {
                                Console.WriteLine("RECEIVED :: RecordingAsked - Lancement de l'enregistrement");
                                vsAudioTCPClient.PrepareTCPConfig(App.DefaultComputer.VocalDirectPcIP, App.DefaultSite.AudioPort,
                                    playerJitterValue, 16, 1, playerJitterEnabled);
                                // ConnectClient runs on a worker task and is waited for at most 6
                                // seconds, so a hung connect cannot block this handler
                                // indefinitely. On timeout or a failed connect the client is forced
                                // down and marked ready again, so the next Record press can retry.
                                Task<bool> task = Task.Run(() =>
                                {
                                    return vsAudioTCPClient.ConnectClient();
                                });

                                // Wait returns false when the six seconds pass. The ConnectClient
                                // task is not cancelled and keeps running in the background.
                                bool res = task.Wait(TimeSpan.FromSeconds(6));
                                if (!res || !vsAudioTCPClient.IsClientConnected)
                                {
                                    try
                                    {
                                        vsAudioTCPClient.DisconnectClient();
                                    }
                                    catch { }

                                    // Setting IsReadyForConnection back to true lets the check
                                    // above pass on the next RecordingAsked transition.
                                    vsAudioTCPClient.IsReadyForConnection = true;

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        StateLabel.Text = "Stop (Erreur à l'enregistrement)";
                                        DisplayAlert("Echec de l'enregistrement", "Impossible d'établir la connexion avec le serveur", "Ok");
                                        RecordingPauseMode();
                                    });

                                    // Leaving the switch here still records the state at the end,
                                    // so the RecordingAsked updates that follow while the workstation
                                    // waits start no new attempt: the next Record press does.
                                    break;
                                }
                            }

                            try
                            {
                                // If starting the recording fails, the page shows the same error
                                // as a connection failure and leaves the switch the same way.
                                vsAudioTCPClient.StartRecording(true, 3000);
                            }
                            catch
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    StateLabel.Text = "Stop (Erreur à l'enregistrement)";
                                    DisplayAlert("Echec de l'enregistrement", "Impossible d'établir la connexion avec le serveur", "Ok");
                                    RecordingPauseMode();
                                });

                                break;
                            }

                            Console.WriteLine("RECEIVED :: RecordingAsked - Enregistrement lancé");

                            break;
                        case PelteMexActionsObj.VocalDirectStates.Recording:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Enregistrement";
                                RecordingMode();
                            });

                            break;
                        // In PauseAsked, RecordingPause and Ready, the audio connection is closed
                        // inside the posted lambda. The stream therefore stops on the UI thread,
                        // after this handler has already stored the new state.
                        case PelteMexActionsObj.VocalDirectStates.PauseAsked:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Arrêt de l'enregistrement";
                                if (vsAudioTCPClient.IsClientConnected)
                                {
                                    Console.WriteLine("INFO - Arrêt de l'enregistrement reçu");
                                    vsAudioTCPClient.DisconnectClient();
                                }
                                PauseAskedMode();
                            });

                            break;
                        case PelteMexActionsObj.VocalDirectStates.RecordingPause:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Pause";
                                if (vsAudioTCPClient.IsClientConnected)
                                {
                                    Console.WriteLine("INFO - Arrêt de l'enregistrement reçu");
                                    vsAudioTCPClient.DisconnectClient();
                                }
                                RecordingPauseMode();
                            });

                            break;
                        case PelteMexActionsObj.VocalDirectStates.Playing:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Lecture";
                                PlayingMode();
                            });

                            break;
                        case PelteMexActionsObj.VocalDirectStates.FastForwarding:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Avance rapide";
                                FastForwardingMode();
                            });

                            break;
                        case PelteMexActionsObj.VocalDirectStates.FastRewinding:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Retour arrière";
                                RewindingMode();
                            });

                            break;
                        // Entering ControlMode is the only place the control frame is shown. Every
                        // other update hides it through the check above the switch.
                        case PelteMexActionsObj.VocalDirectStates.ControlMode:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ControlMode(true);
                            });

                            break;
                        // Ready is drawn like ActiveIdle, but it first closes any open audio
                        // connection, as the pause states do.
                        case PelteMexActionsObj.VocalDirectStates.Ready:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "En attente";
                                if (vsAudioTCPClient.IsClientConnected)
                                {
                                    Console.WriteLine("INFO - Arrêt de l'enregistrement reçu");
                                    vsAudioTCPClient.DisconnectClient();
                                }
                                ActiveMode();
                            });

                            break;
                        // Unlisted states reset the layout through InitialMode(false). Any overlay
                        // already on screen stays visible and its rotation is not stopped.
                        default:
                            Console.WriteLine("SWITCH CASE : DEFAULT");
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                StateLabel.Text = "Stop";
                                InitialMode(false);
                            });
                            break;
                    }
                    // The new state is recorded after its case, a failed RecordingAsked included,
                    // so a repeat of the same state starts nothing again.
                    pelteMexActionsObj_client.CurrentVocalDirectState = pelteMexActionsObj.CurrentVocalDirectState;
                }
            }
        }

        /// <summary>
        /// Sets each of the fourteen button fields of the snapshot to None, leaving its state, mode
        /// and position fields untouched.
        /// </summary>
        private void ResetButtonStates()
        {
            pelteMexActionsObj_client.PlayPause = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.Record = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.FastForward = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.FastRewind = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.Delete = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.Send = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.New = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.InsertOverWrite = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.InstructionDictation = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.AudioPositionChanged = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.Cancel = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.F1 = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.F2 = PelteMexActionsObj.VocalDirectButtonStates.None;
            pelteMexActionsObj_client.F3 = PelteMexActionsObj.VocalDirectButtonStates.None;
        }

        /// <summary>
        /// Handles loss of the command link. It closes the audio stream first, then unhooks and
        /// stops the command client, marks the computer inactive, and shows the overlay with a
        /// retry button.
        /// </summary>
        private void VsAudioCommand_ConnectionLost(string reason)
        {
            Console.WriteLine("EVENT: VsAudioCommand_ConnectionLost() : Raison : " + reason);

            // Si l'enregistrement est en cours, cela le stoppera immédiatement
            try
            {
                if (vsAudioTCPClient != null && vsAudioTCPClient.IsClientConnected)
                {
                    Console.WriteLine("PUSH-TO-TALK - Arrêt de l'enregistrement");
                    vsAudioTCPClient.DisconnectClient();
                }
            }
            catch
            {

            }

            try
            {
                // The three handlers are removed before Stop. Events raised while the client shuts
                // down therefore no longer reach this page. Setting the field to null makes the
                // checks elsewhere treat the command link as gone.
                if(vsAudioCommand != null && vsAudioCommand.IsRunning)
                {
                    Console.WriteLine("VsAudioCommand_ConnectionLost() : Liquidation des évênements");
                    vsAudioCommand.ConnectionLost -= VsAudioCommand_ConnectionLost;
                    vsAudioCommand.ConnectionRefused -= VsAudioCommand_ConnectionRefused;
                    vsAudioCommand.StateChanged -= VsAudioCommand_StateChanged;

                    Console.WriteLine("VsAudioCommand_ConnectionLost() : Arrêt du client");
                    vsAudioCommand.Stop();
                    vsAudioCommand = null;
                }

                // This sits inside the try after the stop, so an exception thrown while stopping
                // the client skips it.
                App.DefaultComputer.IsActive = false;
            }
            catch
            {
            }

            // Passing true shows the retry button, and the reason supplied by the command client
            // is appended under the message.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetInfosOverlayProperties("\uF071",
                        (Color)Application.Current.Resources["QuaternaryColor"],
                        "La connexion à VocalDirect a été perdue." + Environment.NewLine + reason, true);
                ShowInfosOverlay(true);
            });

            Thread.Sleep(50);
        }

        /// <summary>
        /// Handles a refusal from the workstation. It clears the active computer and the selected
        /// id, chooses a message per refusal reason, shows the overlay, and then tears down the
        /// audio stream and command client the same way as a lost connection.
        /// </summary>
        private void VsAudioCommand_ConnectionRefused(VSAudioCommand.ConnectionRefusedState connectionRefusedState)
        {
            Console.WriteLine("EVENT: VsAudioCommand_ConnectionRefused() : " + connectionRefusedState.ToString());

            App.DefaultComputer.IsActive = false;
            // Clearing the selection means no workstation stays selected after a refusal.
            selectedComputerId = string.Empty;

            string infoOverlayText = "Aucun poste de travail connecté";
            bool enableRetryButton = false;
            bool showComputersPage = false;

            // Unknow and TimeOut offer a retry. WrongLogin, IncompatibleVersion and
            // AlreadyConnected send the user to the computer list instead. Any other value keeps
            // the default text, with no retry button and no navigation.
            switch (connectionRefusedState)
            {
                case VSAudioCommand.ConnectionRefusedState.Unknow:
                    infoOverlayText = "La connexion a été refusée par " + App.DefaultComputer.VocalDirectPcName + " :" +
                        Environment.NewLine +
                        Environment.NewLine +
                        "Erreur inconnue";

                    enableRetryButton = true;
                    break;
                case VSAudioCommand.ConnectionRefusedState.WrongLogin:
                    infoOverlayText = "La connexion a été refusée par " + App.DefaultComputer.VocalDirectPcName + " :" +
                        Environment.NewLine +
                        Environment.NewLine +
                        "Login utilisateur invalide";

                    showComputersPage = true;
                    break;
                case VSAudioCommand.ConnectionRefusedState.IncompatibleVersion:
                    infoOverlayText = "La connexion a été refusée par " + App.DefaultComputer.VocalDirectPcName + " :" +
                        Environment.NewLine +
                        Environment.NewLine +
                        "Version de VocalDirect incompatible";

                    showComputersPage = true;
                    break;
                case VSAudioCommand.ConnectionRefusedState.AlreadyConnected:
                    infoOverlayText = "La connexion a été refusée par " + App.DefaultComputer.VocalDirectPcName + " :" +
                        Environment.NewLine +
                        Environment.NewLine +
                        "Un appareil est déjà connecté à ce poste" +
                        Environment.NewLine + 
                        "Arrêtez la connexion en cours ou sélectionnez un autre poste";

                    showComputersPage = true;
                    break;
                case VSAudioCommand.ConnectionRefusedState.TimeOut:
                    infoOverlayText = "La connexion a été abandonnée avec " + App.DefaultComputer.VocalDirectPcName + " :" +
                        Environment.NewLine +
                        Environment.NewLine +
                        "Timeout";

                    enableRetryButton = true;
                    break;
            }
            Thread.Sleep(500);
            

            // This lambda is only posted, so the teardown below this block starts on the current
            // thread without waiting for the overlay to appear.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetInfosOverlayProperties("\uF071",
                    (Color)Application.Current.Resources["QuaternaryColor"],
                    infoOverlayText, enableRetryButton);
                ShowInfosOverlay(true);

                if (showComputersPage)
                {
                    Console.WriteLine("AFFICHAGE COMPUTERSPAGE - DisconnectVSDatingProxy");
                    PushAsyncComputersPage();
                }

                // Letting the screen sleep again is tied to the refusal, since the page no longer
                // holds a live session.
                Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
            });
            

            // Si l'enregistrement est en cours, cela le stoppera immédiatement
            try
            {
                if (vsAudioTCPClient != null && vsAudioTCPClient.IsClientConnected)
                {
                    Console.WriteLine("PUSH-TO-TALK - Arrêt de l'enregistrement");
                    vsAudioTCPClient.DisconnectClient();
                }
            }
            catch
            {

            }

            // Same teardown as VsAudioCommand_ConnectionLost, except IsActive was already cleared
            // at the top of this handler.
            try
            {
                if (vsAudioCommand != null && vsAudioCommand.IsRunning)
                {
                    Console.WriteLine("VsAudioCommand_ConnectionRefused() : Liquidation des évênements");
                    vsAudioCommand.ConnectionLost -= VsAudioCommand_ConnectionLost;
                    vsAudioCommand.ConnectionRefused -= VsAudioCommand_ConnectionRefused;
                    vsAudioCommand.StateChanged -= VsAudioCommand_StateChanged;

                    Console.WriteLine("VsAudioCommand_ConnectionRefused() : Arrêt du client");
                    vsAudioCommand.Stop();
                    vsAudioCommand = null;
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Handles loss of the dating-proxy link. When the page is loaded, the computer list is not
        /// shown and the command client is still running, it calls DisconnectDatingProxy (logged as
        /// an automatic reconnection). Otherwise it shows a retry overlay.
        /// </summary>
        private void VSDatingClient_ConnectionLost()
        {
            Console.WriteLine("EVENT : AudioRecorderPage : VSDatingClient_ConnectionLost()");

            try
            {
                // Any failing condition, including a command client already stopped by one of the
                // handlers above, leads to the overlay branch instead.
                if (loaded && !App.ComputersPageShowed && vsAudioCommand != null && vsAudioCommand.IsRunning)
                {
                    Console.WriteLine("Tentative de reconnexion automatique au Proxy...");
                    DisconnectDatingProxy(true, true, true);
                }
                else
                {
                    Thread.Sleep(50);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetInfosOverlayProperties("\uF071",
                                                (Color)Application.Current.Resources["QuaternaryColor"],
                                                "Connexion au serveur perdue.", true);
                        ShowInfosOverlay(true);
                    });
                }
            }
            catch
            {

            }
        }

        #endregion

        /// <summary>
        /// The App.ComputersPageShowed check keeps a second ComputersPage from being pushed when
        /// several refusals or losses arrive. The PushAsync task is not awaited.
        /// </summary>
        void PushAsyncComputersPage()
        {
            if (!App.ComputersPageShowed)
            {
                Console.WriteLine("PushAsyncComputersPage() : Affichage de la liste des postes");
                Navigation.PushAsync(new ComputersPage(true));
            }
        }

        #region METHODES
        /// <summary>
        /// Shows a message that fades out over delayInMilliseconds, then hides its frame when the
        /// timer fires. A new call while a tooltip is showing replaces the text and restarts both
        /// the fade and the timer.
        /// </summary>
        void ShowToolTip(string message, int delayInMilliseconds = 2000)
        {
            // Dispose throws on a task that has not finished. The catch lets the new tooltip
            // proceed in that case, and the field is overwritten below anyway.
            if(tooltipFadeToTask != null)
            {
                try
                {
                    tooltipFadeToTask.Dispose();
                    tooltipFadeToTask = null;
                }
                catch
                {

                }
            }

            TooltipLabel.Text = message;
            TooltipFrame.IsVisible = true;
            TooltipFrame.Opacity = 1;

            // The fade runs from opacity 1 to 0 over the whole delay. CubicIn keeps the text
            // mostly visible early on and drops it fastest near the end.
            tooltipFadeToTask = TooltipFrame.FadeTo(0, (uint)delayInMilliseconds, Easing.CubicIn);

            // The timer is created once, with the delay from the first call. Later calls only stop
            // and start it again, so a different delayInMilliseconds changes the fade length but
            // not when the frame is hidden.
            if (tooltipStoppableTimer != null)
            {
                tooltipStoppableTimer.Stop();

                tooltipStoppableTimer.Start();
            }
            else
            {
                tooltipStoppableTimer = new StoppableTimer(TimeSpan.FromMilliseconds(delayInMilliseconds), () =>
                {
                    TooltipLabel.Text = "";

                    TooltipFrame.IsVisible = false;
                });

                tooltipStoppableTimer.Start();
            }
        }

        /// <summary>
        /// Hiding also hides the retry button, so the next overlay starts without it unless a
        /// SetInfosOverlayProperties call turns it on. Showing leaves the button as it is.
        /// </summary>
        void ShowInfosOverlay(bool show = true)
        {
            if (show)
            {
                InfoFrame.IsVisible = true;
            }
            else
            {
                InfoRetryButton.IsVisible = false;
                InfoFrame.IsVisible = false;
            }
        }

        /// <summary>
        /// This overload gives the icon separate light-theme and dark-theme colors through
        /// SetAppThemeColor. The retry button is written only when its visibility actually changes.
        /// </summary>
        void SetInfosOverlayProperties(string iconGlyph, Color lightGlyphColor, Color darkGlyphColor, string text, bool retryBoutonVisible = false)
        {
            InfoGlyph.Glyph = iconGlyph;
            InfoGlyph.SetAppThemeColor(FontImageSource.ColorProperty, lightGlyphColor, darkGlyphColor);

            InfoLabel.Text = text;

            if(retryBoutonVisible != InfoRetryButton.IsVisible)
            {
                InfoRetryButton.IsVisible = retryBoutonVisible;
            }
        }

        /// <summary>
        /// This overload applies a single icon color for both themes. Otherwise it sets the glyph,
        /// text and retry button the same way.
        /// </summary>
        void SetInfosOverlayProperties(string iconGlyph, Color glyphColor, string text, bool retryBoutonVisible = false)
        {
            InfoGlyph.Glyph = iconGlyph;
            InfoGlyph.Color = glyphColor;

            InfoLabel.Text = text;

            if (retryBoutonVisible != InfoRetryButton.IsVisible)
            {
                InfoRetryButton.IsVisible = retryBoutonVisible;
            }
        }

        /// <summary>
        /// This overload changes only the text and retry button, keeping whatever glyph and color
        /// were set before.
        /// </summary>
        void SetInfosOverlayProperties(string text, bool retryBoutonVisible = false)
        {
            InfoLabel.Text = text;

            if (retryBoutonVisible != InfoRetryButton.IsVisible)
            {
                InfoRetryButton.IsVisible = retryBoutonVisible;
            }
        }

        /// <summary>
        /// Draws a 12-bar level meter. Each local starts as that bar's weight and is then replaced
        /// by its height: round(value / 100 × weight) + 15, clamped to the range 12 to 100.
        /// </summary>
        void SetVueMeterValue(double value)
        {
            double vmb1Height = 16;
            double vmb2Height = 36;
            double vmb3Height = 60;
            double vmb4Height = 80;
            double vmb5Height = 50;
            double vmb6Height = 24;
            double vmb7Height = 60;
            double vmb8Height = 100;
            double vmb9Height = 70;
            double vmb10Height = 42;
            double vmb11Height = 24;
            double vmb12Height = 16;

            // Example for bar 1 (weight 16) at value 50: 50 / 100 × 16 = 8, and 8 + 15 = 23. Bar 8
            // (weight 100) at value 100 gives 115, which is clamped to 100. At value 0 every bar
            // is 15, so the lower clamp applies only to negative input.
            vmb1Height = Math.Round((value / 100 * vmb1Height)) + 15;
            if (vmb1Height < 12) { vmb1Height = 12; }
            if (vmb1Height > 100) { vmb1Height = 100; }
            vmb1.HeightRequest = vmb1Height;

            vmb2Height = Math.Round((value / 100 * vmb2Height)) + 15;
            if (vmb2Height < 12) { vmb2Height = 12; }
            if (vmb2Height > 100) { vmb2Height = 100; }
            vmb2.HeightRequest = vmb2Height;

            vmb3Height = Math.Round((value / 100 * vmb3Height)) + 15;
            if (vmb3Height < 12) { vmb3Height = 12; }
            if (vmb3Height > 100) { vmb3Height = 100; }
            vmb3.HeightRequest = vmb3Height;

            vmb4Height = Math.Round((value / 100 * vmb4Height)) + 15;
            if (vmb4Height < 12) { vmb4Height = 12; }
            if (vmb4Height > 100) { vmb4Height = 100; }
            vmb4.HeightRequest = vmb4Height;

            vmb5Height = Math.Round((value / 100 * vmb5Height)) + 15;
            if (vmb5Height < 12) { vmb5Height = 12; }
            if (vmb5Height > 100) { vmb5Height = 100; }
            vmb5.HeightRequest = vmb5Height;

            vmb6Height = Math.Round((value / 100 * vmb6Height)) + 15;
            if (vmb6Height < 12) { vmb6Height = 12; }
            if (vmb6Height > 100) { vmb6Height = 100; }
            vmb6.HeightRequest = vmb6Height;

            vmb7Height = Math.Round((value / 100 * vmb7Height)) + 15;
            if (vmb7Height < 12) { vmb7Height = 12; }
            if (vmb7Height > 100) { vmb7Height = 100; }
            vmb7.HeightRequest = vmb7Height;

            vmb8Height = Math.Round((value / 100 * vmb8Height)) + 15;
            if (vmb8Height < 12) { vmb8Height = 12; }
            if (vmb8Height > 100) { vmb8Height = 100; }
            vmb8.HeightRequest = vmb8Height;

            vmb9Height = Math.Round((value / 100 * vmb9Height)) + 15;
            if (vmb9Height < 12) { vmb9Height = 12; }
            if (vmb9Height > 100) { vmb9Height = 100; }
            vmb9.HeightRequest = vmb9Height;

            vmb10Height = Math.Round((value / 100 * vmb10Height)) + 15;
            if (vmb10Height < 12) { vmb10Height = 12; }
            if (vmb10Height > 100) { vmb10Height = 100; }
            vmb10.HeightRequest = vmb10Height;

            vmb11Height = Math.Round((value / 100 * vmb11Height)) + 15;
            if (vmb11Height < 12) { vmb11Height = 12; }
            if (vmb11Height > 100) { vmb11Height = 100; }
            vmb11.HeightRequest = vmb11Height;

            vmb12Height = Math.Round((value / 100 * vmb12Height)) + 15;
            if (vmb12Height < 12) { vmb12Height = 12; }
            if (vmb12Height > 100) { vmb12Height = 100; }
            vmb12.HeightRequest = vmb12Height;
        }

        /// <summary>
        /// Sets the slider range and value and both time labels from millisecond values. The labels
        /// show the raw numbers, while the slider value is clamped to the duration.
        /// </summary>
        void SetAudioTime(long position, long duration)
        {
            if (duration == 0)
            {
                // A Slider's Maximum must stay above its Minimum, so a zero duration uses 1.
                // Maximum is set before Value, because the slider coerces Value into its current
                // range.
                AudioSlider.Maximum = 1;
            }
            else
            {
                AudioSlider.Maximum = duration;
            }

            // Example: position 5000 with duration 0 puts the slider at 0 against a Maximum of 1,
            // while the position label still shows 5000 ms formatted.
            if (position > duration)
            {
                AudioSlider.Value = duration;
            }
            else
            {
                AudioSlider.Value = position;
            }

            AudioPositionLabel.Text = MilliSecondsToHms(position);
            AudioDurationLabel.Text = MilliSecondsToHms(duration);
        }

        /// <summary>
        /// Moves only the thumb and the position label, clamping to the Maximum already set by
        /// SetAudioTime. The duration label is left unchanged.
        /// </summary>
        void SetAudioPosition(long position)
        {
            if (position > AudioSlider.Maximum)
            {
                AudioSlider.Value = AudioSlider.Maximum;
            }
            else
            {
                AudioSlider.Value = position;
            }

            AudioPositionLabel.Text = MilliSecondsToHms(position);
        }

        /// <summary>
        /// The visibility of the control-mode frame is written only when it differs from the
        /// current value.
        /// </summary>
        void ControlMode(bool show)
        {
            if (ControlModeFrame.IsVisible != show)
            {
                ControlModeFrame.IsVisible = show;
            }
        }

        /// <summary>
        /// Resets the layout to dictation mode with recording paused and the control frame hidden.
        /// Pass false to keep the current overlay and its rotating icon on screen.
        /// </summary>
        void InitialMode(bool hideInfoOverlay = true)
        {
            if (hideInfoOverlay)
            {
                animateInfoImage.StopRotation();

                ShowInfosOverlay(false);
            }

            ControlMode(false);
            DictationMode();
            RecordingPauseMode();
        }

        /// <summary>
        /// InitialMode runs first, so its hiding of the overlay and stopping of the rotation happen
        /// before the connecting message and spinner are set up and shown.
        /// </summary>
        void ConnectingMode()
        {
            InitialMode();

            SetInfosOverlayProperties("\uF110",
                            (Color)Application.Current.Resources["QuaternaryColor"],
                            "VocalDirect est en cours de connexion", false);
            // The rotation is started without awaiting it, so the overlay is shown right away
            // while the animation runs.
            animateInfoImage.StartRotationAsync();
            ShowInfosOverlay(true);
        }
        #endregion
    }
}
