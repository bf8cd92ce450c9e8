/*
 * Manages the page's two network links: a relay proxy client kept on App.VSDatingClient and an
 * audio command channel to the stored workstation, kept in vsAudioCommand. ConnectPelteMex claims
 * the connect state under a lock, then calls ConnectToDatingProxy and ConnectToAudioCommand,
 * either once each or in retry loops with a five-second countdown. Unless silentMode is set, it
 * posts overlay and spinner updates to the main thread. DisconnectPelteMex and
 * DisconnectDatingProxy detach handlers, stop the clients and clear them, then either reconnect
 * through ConnectPelteMex or open the computers page. Shared flags (three connecting flags,
 * shouldStopPelteMexConnection and the handler-attached flags) coordinate these calls, and every
 * method blocks its calling thread with Thread.Sleep.
 */
using NAudio.Wave;
using System;
using PelteMex.Classes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using System.IO.Pipes;
using Xamarin.Forms.Shapes;
using ZXing.Net.Mobile.Forms;
using System.Net.Sockets;
using BridaLor;

namespace PelteMex.Views
{
    public partial class AudioRecorderPage : ContentPage
    {
        /// <summary>
        /// Connects the relay proxy and then the selected workstation's audio command channel, on
        /// the calling thread. Returns true when every requested link is up. Returns false when a
        /// lower-priority call yields, when a stop is requested, when a one-shot attempt fails, or
        /// when no workstation is stored. Every exit path resets pelteMexIsConnecting to false.
        /// </summary>
        public bool ConnectPelteMex(bool connectDatingProxy = true, bool connectAudioCommand = true, bool autoReconnectDatingProxy = true, bool autoReconnectAudioCommand = true, bool stopActualConnectionBeforeTry = true, bool silentMode = false, bool enableComputersPage = true)
        {
            Console.WriteLine("ConnectPelteMex({0}, {1}, {2}, {3}, {4})", connectDatingProxy, connectAudioCommand, autoReconnectDatingProxy, autoReconnectAudioCommand, stopActualConnectionBeforeTry);
            // result starts true and only exit paths set it false, so a call with both
            // connectDatingProxy and connectAudioCommand false skips both stages, hides the
            // overlay (when not silent) and returns true.
            bool result = true;
            // The check and the claim of pelteMexIsConnecting are made under one lock, so two
            // callers at the same moment cannot both find no attempt running and both connect.
            lock (connectPelteMexLock)
            {
                // Any of the three flags counts as a running attempt, because ConnectToDatingProxy
                // and ConnectToAudioCommand set their own flag while they work, even when called
                // outside ConnectPelteMex.
                if (pelteMexIsConnecting || vsDatingProxyIsConnecting || vsAudioCommandIsConnecting)
                {
                    Console.WriteLine("ConnectPelteMex() : Une tentative est déjà en cours d'exécution");
                    // With stopActualConnectionBeforeTry the new call takes priority and waits for
                    // the running attempt to give up. The wait happens inside the lock, so any
                    // further caller queues on the lock until this call has claimed
                    // pelteMexIsConnecting.
                    if (stopActualConnectionBeforeTry)
                    {
                        Console.WriteLine("ConnectPelteMex() : Demande d'arrêt de la tentative en cours");
                        shouldStopPelteMexConnection = true;
                        // The running attempt notices the stop request only at its checkpoints:
                        // the top of each retry pass and after each one-second countdown tick. It
                        // never notices it during a connect call, and never on the one-shot paths,
                        // so this wait can last as long as that call takes.
                        Thread.Sleep(500);
                        while (pelteMexIsConnecting || vsDatingProxyIsConnecting || vsAudioCommandIsConnecting)
                        {
                            // The stop request is set again on every pass. The running attempt keeps
                            // polling it until it clears pelteMexIsConnecting, and this loop only
                            // ends once all three connecting flags are false.
                            shouldStopPelteMexConnection = true;
                            Thread.Sleep(500);
                        }
                        Console.WriteLine("ConnectPelteMex() : La tentative en cours a été arrêtée");
                    }
                    else
                    {
                        Console.WriteLine("ConnectPelteMex() : Priorité faible face à la tentative en cours. Abandon.");
                        // This call yields without touching pelteMexIsConnecting, because that
                        // flag belongs to the attempt already running.
                        result = false;
                        return result;
                    }
                }

                Console.WriteLine("ConnectPelteMex() : Démarrage de la connexion");
                pelteMexIsConnecting = true;
            }
            // Clears any stop request left over from the attempt this call may have just waited
            // on, so the new attempt does not cancel itself at its first checkpoint.
            shouldStopPelteMexConnection = false;
            if (connectDatingProxy)
            {
                Console.WriteLine("ConnectPelteMex() : ConnectToDatingProxy()");
                bool connectResult = false;
                // With auto-reconnect, the proxy stage repeats until it connects or a stop
                // arrives. Without it, there is a single try and the whole call gives up on
                // failure.
                if (autoReconnectDatingProxy)
                {
                    while (!connectResult)
                    {
                        // First stop checkpoint of each pass. It stops the spinner and releases
                        // pelteMexIsConnecting before returning false.
                        if (shouldStopPelteMexConnection)
                        {
                            if (!silentMode)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    animateInfoImage.StopRotation();
                                });
                                // Each 50 ms pause after a main-thread post gives the UI a moment
                                // to apply the change. BeginInvokeOnMainThread does not wait for
                                // the work to finish.
                                Thread.Sleep(50);
                            }
                            Console.WriteLine("ConnectPelteMex() : Arrêt de la tentative de connexion au Proxy reçue");
                            result = pelteMexIsConnecting = false;
                            return result;
                        }

                        if (!silentMode)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetInfosOverlayProperties("\uf110", (Color)Application.Current.Resources["LightShellText"], (Color)Application.Current.Resources["DarkShellText"], "Connexion au serveur en cours...");
                                ShowInfosOverlay();
                                animateInfoImage.StartRotation();
                            });
                            Thread.Sleep(50);
                        }

                        // ConnectToDatingProxy returns false at once while the computers page is
                        // shown, so this loop keeps retrying every five seconds until that page
                        // closes or a stop is requested.
                        connectResult = ConnectToDatingProxy();
                        if (connectResult)
                            break;
                        Console.WriteLine("ConnectPelteMex() : Connexion au DatingProxy échouée. Nouvelle tentative...");
                        if (!silentMode)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                animateInfoImage.StopRotation();
                            });
                            Thread.Sleep(50);
                        }
                        // The countdown runs i = 5, 4, 3, 2, 1 with one second per step, so a
                        // failed try is followed by about five seconds before the next one. suffix
                        // drops the plural "s" for i = 1, for example "Nouvelle tentative dans 1
                        // seconde...".
                        for (int i = 5; i >= 1; i--)
                        {
                            string suffix = "s";
                            if (i == 1)
                            {
                                suffix = "";
                            }
                            if (!silentMode)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    SetInfosOverlayProperties("\uf071", (Color)Application.Current.Resources["QuaternaryColor"], "Connexion au serveur impossible.\n\nNouvelle tentative dans " + i.ToString() + " seconde" + suffix + "...");
                                });
                            }
                            Thread.Sleep(1000);
                            // Checked after every one-second tick, so a stop request made during
                            // the countdown is seen within about a second.
                            if (shouldStopPelteMexConnection)
                            {
                                if (!silentMode)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        animateInfoImage.StopRotation();
                                    });
                                    Thread.Sleep(50);
                                }
                                Console.WriteLine("ConnectPelteMex() : Arrêt de la tentative de connexion au Proxy reçue");
                                result = pelteMexIsConnecting = false;
                                return result;
                            }
                        }
                    }
                }
                else
                {
                    if (!silentMode)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetInfosOverlayProperties("\uf110", (Color)Application.Current.Resources["LightShellText"], (Color)Application.Current.Resources["DarkShellText"], "Connexion au serveur en cours...");
                            ShowInfosOverlay();
                            animateInfoImage.StartRotation();
                        });
                        Thread.Sleep(50);
                    }
                    // The one-shot path has no stop checkpoint. On failure the error message stays
                    // on the overlay and pelteMexIsConnecting is released.
                    connectResult = ConnectToDatingProxy();
                    if (!connectResult)
                    {
                        Console.WriteLine("ConnectPelteMex() : Connexion au DatingProxy échouée. Abandon.");
                        if (!silentMode)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                animateInfoImage.StopRotation();
                            });
                            Thread.Sleep(50);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetInfosOverlayProperties("\uf071", (Color)Application.Current.Resources["QuaternaryColor"], "Connexion au serveur impossible.", true);
                            });
                            Thread.Sleep(50);
                        }
                        result = pelteMexIsConnecting = false;
                        return result;
                    }
                }
                Console.WriteLine("ConnectPelteMex() : Connexion au DatingProxy réussie.");
            }
            if (connectAudioCommand)
            {
                // The title is reset before trying, so it shows the workstation name only after
                // a connect below succeeds.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Title = "Mic. - Non connecté";
                });
                Thread.Sleep(50);

                // A missing workstation or an empty IP ends the call with false even when the
                // proxy stage above has just succeeded. The proxy connection stays up.
                if (App.DefaultComputer == null || string.IsNullOrEmpty(App.DefaultComputer.VocalDirectPcIP))
                {
                    Console.WriteLine("ConnectPelteMex() : Aucun poste n'est mémorisé pour ce site. Arrêt de la tentative.");
                    if (!silentMode)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            animateInfoImage.StopRotation();
                        });
                        Thread.Sleep(50);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetInfosOverlayProperties("\uf141", (Color)Application.Current.Resources["LightShellText"], (Color)Application.Current.Resources["DarkShellText"], "Sélectionnez un poste\npour vous connecter à VocalDirect");
                            ShowInfosOverlay();
                        });
                        Thread.Sleep(50);
                    }
                    // enableComputersPage decides whether the workstation selection page is opened
                    // here. DisconnectDatingProxy's reconnect passes false.
                    if (enableComputersPage)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PushAsyncComputersPage();
                        });
                    }
                    result = pelteMexIsConnecting = false;
                    return result;
                }

                Console.WriteLine("ConnectPelteMex() : ConnectToAudioCommand()");
                bool connectResult = false;
                if (autoReconnectAudioCommand)
                {
                    // Same retry pattern as the proxy stage: a stop checkpoint, one try, then a
                    // five-second countdown with a checkpoint after each second.
                    while (!connectResult)
                    {
                        if (shouldStopPelteMexConnection)
                        {
                            if (!silentMode)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    animateInfoImage.StopRotation();
                                });
                                Thread.Sleep(50);
                            }
                            Console.WriteLine("ConnectPelteMex() : Arrêt de la tentative de connexion à VocalDirect reçue");
                            result = pelteMexIsConnecting = false;
                            return result;
                        }

                        if (!silentMode)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetInfosOverlayProperties("\uf110", (Color)Application.Current.Resources["LightShellText"], (Color)Application.Current.Resources["DarkShellText"], "Connexion à VocalDirect en cours...");
                                ShowInfosOverlay();
                                animateInfoImage.StartRotation();
                            });
                            Thread.Sleep(50);
                        }

                        connectResult = ConnectToAudioCommand();
                        if (connectResult)
                        {
                            // On success, the title and KeepScreenOn changes are posted to the
                            // main thread, while IsActive is set at once on this thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Title = "Mic. - " + App.DefaultComputer.VocalDirectPcName;
                                DeviceDisplay.KeepScreenOn = true;
                            });
                            // The computer is marked active only after a successful connect.
                            // DisconnectPelteMex clears this flag again.
                            App.DefaultComputer.IsActive = true;
                            break;
                        }
                        Console.WriteLine("ConnectPelteMex() : Connexion à VocalDirect échouée. Nouvelle tentative...");
                        if (!silentMode)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                animateInfoImage.StopRotation();
                            });
                            Thread.Sleep(50);
                        }
                        for (int i = 5; i >= 1; i--)
                        {
                            string suffix = "s";
                            if (i == 1)
                            {
                                suffix = "";
                            }
                            if (!silentMode)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The countdown message names the workstation through
                                    // VocalDirectPcName, read fresh on each tick.
                                    SetInfosOverlayProperties("\uf071", (Color)Application.Current.Resources["QuaternaryColor"], "Connexion à " + App.DefaultComputer.VocalDirectPcName + " impossible.\n\nNouvelle tentative dans " + i.ToString() + " seconde" + suffix + "...");
                                });
                            }
                            Thread.Sleep(1000);
                            if (shouldStopPelteMexConnection)
                            {
                                if (!silentMode)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        animateInfoImage.StopRotation();
                                    });
                                    Thread.Sleep(50);
                                }
                                Console.WriteLine("ConnectPelteMex() : Arrêt de la tentative de connexion à VocalDirect reçue");
                                result = pelteMexIsConnecting = false;
                                return result;
                            }
                        }
                    }
                }
                else
                {
                    if (!silentMode)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetInfosOverlayProperties("\uf110", (Color)Application.Current.Resources["LightShellText"], (Color)Application.Current.Resources["DarkShellText"], "Connexion à VocalDirect en cours...");
                            ShowInfosOverlay();
                            animateInfoImage.StartRotation();
                        });
                        Thread.Sleep(50);
                    }
                    // The one-shot audio path applies the same success steps as the retry loop,
                    // but on failure it returns false without any stop check.
                    connectResult = ConnectToAudioCommand();
                    if (connectResult)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Title = "Mic. - " + App.DefaultComputer.VocalDirectPcName;
                            DeviceDisplay.KeepScreenOn = true;
                        });
                        App.DefaultComputer.IsActive = true;
                    }
                    else
                    {
                        Console.WriteLine("ConnectPelteMex() : Connexion à VocalDirect échouée. Abandon.");
                        if (!silentMode)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                animateInfoImage.StopRotation();
                            });
                            Thread.Sleep(50);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetInfosOverlayProperties("\uf071", (Color)Application.Current.Resources["QuaternaryColor"], "Connexion à " + App.DefaultComputer.VocalDirectPcName + " impossible.", true);
                            });
                            Thread.Sleep(50);
                        }
                        result = pelteMexIsConnecting = false;
                        return result;
                    }
                }
                Console.WriteLine("ConnectPelteMex() : Connexion à VocalDirect réussie.");
            }

            // Reached only when every requested stage succeeded. The spinner stops, and
            // ShowInfosOverlay is called with false, unlike the argument-less calls that opened
            // the overlay.
            if (!silentMode)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    animateInfoImage.StopRotation();
                });
                Thread.Sleep(50);
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowInfosOverlay(false);
                });
                Thread.Sleep(50);
            }

            // result is still true here, and pelteMexIsConnecting is released last so a waiting
            // caller can proceed.
            pelteMexIsConnecting = false;
            Console.WriteLine("ConnectPelteMex() : Fin de l'exécution. Return : " + result.ToString());
            return result;
        }

        /// <summary>
        /// Returns true when a running proxy client already exists. Otherwise it builds a new
        /// client from the default site's URL, server port and lower-cased login, then attaches the
        /// list-changed and connection-lost handlers. Success means the constructor returned
        /// without throwing, and any exception becomes false.
        /// </summary>
        bool ConnectToDatingProxy()
        {
            Console.WriteLine("ConnectToDatingProxy()");
            bool result = false;
            
            // While the computers page is shown, this returns false before setting
            // vsDatingProxyIsConnecting, so no flag is left set.
            if (App.ComputersPageShowed)
            {
                Console.WriteLine("ConnectToDatingProxy() : ComputersPageShowed - Tentative de connexion annulée");
                return result;
            }
            vsDatingProxyIsConnecting = true;

            // A client that exists but reports IsRunning false is replaced with a new one, not
            // reused.
            if (App.VSDatingClient == null || App.VSDatingClient.IsRunning == false)
            {
                try
                {
                    // A null App.DefaultSite, or a null Login, throws inside this try and is
                    // turned into a false result by the catch below.
                    string hostname = App.DefaultSite.URL;
                    int serverPort = App.DefaultSite.ServerPort;
                    Console.WriteLine("ConnectToDatingProxy() : Tentative de connexion au serveur de proxy [" + hostname + ":" + serverPort + "]...");
                    App.VSDatingClient = new VSDatingClient(hostname, serverPort, true, new PelteMexInitObj(string.Empty, string.Empty, App.DefaultSite.Login.ToLower()));
                    // The attach flags guard against adding the same handler twice. The
                    // list-changed flag lives on App, so any code that detaches the handler must
                    // also reset that flag. A new client has no handler yet: the flags of the one
                    // it replaces (e.g. stopped by itself after a lost connection) are reset.
                    App.VSDatingClientListChangedEventAttached = vsDatingClientconnectionLostEventAttached = false;
                    if (!App.VSDatingClientListChangedEventAttached)
                    {
                        App.VSDatingClient.ListChanged += App.VSDatingClient_ListChanged;
                        App.VSDatingClientListChangedEventAttached = true;
                    }
                    if (!vsDatingClientconnectionLostEventAttached)
                    {
                        App.VSDatingClient.ConnectionLost += VSDatingClient_ConnectionLost;
                        vsDatingClientconnectionLostEventAttached = true;
                    }

                    Console.WriteLine("ConnectToDatingProxy() : Connexion au serveur de proxy réussie !");
                    result = true;
                }
                catch (Exception pelteMexDatingException)
                {
                    Console.WriteLine("ConnectToDatingProxy() : Connexion au serveur de proxy impossible : " + pelteMexDatingException.Message);
                    result = false;
                }
            }
            else
            {
                Console.WriteLine("ConnectToDatingProxy() : Connexion au serveur de proxy déjà établie");
                result = true;
            }
            // The proxy connecting flag is cleared on both success and failure, so
            // ConnectPelteMex's wait loop can end.
            vsDatingProxyIsConnecting = false;
            return result;
        }

        /// <summary>
        /// Detaches this page's handlers from any previous command channel before replacing it, so
        /// the old instance no longer calls into the page. It then builds a channel to the
        /// workstation IP on the site's command port, starts it, and records the user and app
        /// version on pelteMexActionsObj_client.
        /// </summary>
        bool ConnectToAudioCommand()
        {
            Console.WriteLine("ConnectToAudioCommand()");
            bool result = false;
            // Same computers-page guard as the proxy: it returns false before
            // vsAudioCommandIsConnecting is set.
            if (App.ComputersPageShowed)
            {
                Console.WriteLine("ConnectToAudioCommand() : ComputersPageShowed - Tentative de connexion annulée");
                return result;
            }
            vsAudioCommandIsConnecting = true;
            if (vsAudioCommand != null)
            {
                try
                {
                    Console.WriteLine("ConnectToAudioCommand() : Liquidation des évênements");
                    // With field-like events, removing a handler that was never added is a no-op.
                    // The catch only logs and lets the reconnect continue.
                    vsAudioCommand.ConnectionLost -= VsAudioCommand_ConnectionLost;
                    vsAudioCommand.ConnectionRefused -= VsAudioCommand_ConnectionRefused;
                    vsAudioCommand.StateChanged -= VsAudioCommand_StateChanged;
                }
                catch
                {
                    Console.WriteLine("ConnectToAudioCommand() : Liquidation des évênements impossible - echec ou null");
                }
            }
            // Checked again here because this method can run without ConnectPelteMex's own
            // workstation check.
            if (App.DefaultComputer == null || string.IsNullOrEmpty(App.DefaultComputer.VocalDirectPcIP))
            {
                Console.WriteLine("ConnectToAudioCommand() : Aucun poste n'est mémorisé pour ce site. Arrêt de la tentative.");
                result = false;
            }
            else
            {
                try
                {
                    Console.WriteLine("ConnectToAudioCommand() : Tentative Connexion à VocalDirect [" + App.DefaultComputer.VocalDirectPcIP + ":" + App.DefaultSite.CommandPort + "]...");
                    vsAudioCommand = new VSAudioCommand(App.DefaultComputer.VocalDirectPcIP, App.DefaultSite.CommandPort, false);
                    // Handlers are attached before Start, so refusal, loss or state events raised
                    // while starting reach this page.
                    vsAudioCommand.ConnectionLost += VsAudioCommand_ConnectionLost;
                    vsAudioCommand.ConnectionRefused += VsAudioCommand_ConnectionRefused;
                    vsAudioCommand.StateChanged += VsAudioCommand_StateChanged;
                    vsAudioCommand.Start();
                    Console.WriteLine("ConnectToAudioCommand() : Connexion à VocalDirect réussie !");

                    // These values are set only after Start returns. If Start throws,
                    // pelteMexActionsObj_client keeps whatever it held before.
                    pelteMexActionsObj_client.User = App.DefaultComputer.Login.ToLower();
                    pelteMexActionsObj_client.VersionPelteMex = AppInfo.VersionString;
                    result = true;
                }
                catch (Exception pelteMexCommandException)
                {
                    Console.WriteLine("ConnectToAudioCommand() : Connexion à " + App.DefaultComputer.VocalDirectPcName + " impossible : " + pelteMexCommandException.Message);
                    result = false;
                }
            }
            // Cleared on both success and failure, so ConnectPelteMex's wait loop can end.
            vsAudioCommandIsConnecting = false;
            return result;
        }

        /// <summary>
        /// Tears down the audio command channel when there is one, the proxy client when
        /// disconnectDatingClient is set, and the audio TCP client. It then either reconnects both
        /// links, stopping any running attempt, or opens the computers page. It returns the
        /// reconnect result, or true when there is no reconnect.
        /// </summary>
        public bool DisconnectPelteMex(bool thenReconnect, bool disconnectDatingClient = true, bool autoReconnectCommand = true, bool autoReconnectProxy = true, bool enableComputersPage = false)
        {
            Console.WriteLine("DisconnectVSAudioCommand()");
            bool result = true;
            if (vsAudioCommand != null)
            {
                try
                {
                    Console.WriteLine("DisconnectVSAudioCommand() : Liquidation des évênements vsAudioCommand");
                    // Handlers are removed before Stop, so a connection-lost event raised by
                    // stopping is not handled by this page.
                    vsAudioCommand.ConnectionLost -= VsAudioCommand_ConnectionLost;
                    vsAudioCommand.ConnectionRefused -= VsAudioCommand_ConnectionRefused;
                    vsAudioCommand.StateChanged -= VsAudioCommand_StateChanged;
                }
                catch
                {
                    Console.WriteLine("DisconnectVSAudioCommand() : Liquidation des évênements vsAudioCommand impossible - echec ou null");
                }
                // Stop is tried only on a running channel. A failure is logged and the teardown
                // still continues.
                if (vsAudioCommand.IsRunning)
                {
                    try
                    {
                        vsAudioCommand.Stop();
                    }
                    catch
                    {
                        Console.WriteLine("DisconnectVSAudioCommand() : Impossible d'arrêter vsAudioCommand...");
                    }
                }
                if (App.DefaultComputer != null)
                {
                    App.DefaultComputer.IsActive = false;
                }
                // The field is cleared even if Stop threw, so the next ConnectToAudioCommand
                // builds a fresh channel.
                vsAudioCommand = null;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Title = "Mic. - Non connecté";
                });
            }
            // Only a running proxy client is stopped. A stopped one stays in App.VSDatingClient,
            // and ConnectToDatingProxy replaces it on the next connect.
            if ((App.VSDatingClient != null) && (disconnectDatingClient) && (App.VSDatingClient.IsRunning == true))
            {
                try
                {
                    // Each handler is removed only if its flag says it is attached, and the flag
                    // is reset so it matches the client's real state.
                    if (App.VSDatingClientListChangedEventAttached)
                    {
                        App.VSDatingClient.ListChanged -= App.VSDatingClient_ListChanged;
                        App.VSDatingClientListChangedEventAttached = false;
                    }
                    if (vsDatingClientconnectionLostEventAttached)
                    {
                        App.VSDatingClient.ConnectionLost -= VSDatingClient_ConnectionLost;
                        vsDatingClientconnectionLostEventAttached = false;
                    }
                    App.VSDatingClient.Stop();
                }
                catch
                {
                    Console.WriteLine("DisconnectVSAudioCommand() : Impossible d'arrêter vsDatingClient...");
                }
                // Cleared even when Stop threw, so the next ConnectToDatingProxy creates a new
                // client.
                App.VSDatingClient = null;
            }

            // Only a connected TCP client is disconnected. The vsAudioTCPClient reference itself
            // is kept.
            if ((vsAudioTCPClient != null) && (vsAudioTCPClient.IsClientConnected))
            {
                try
                {
                    vsAudioTCPClient.DisconnectClient();
                }
                catch
                {
                    Console.WriteLine("DisconnectVSAudioCommand() : Impossible d'arrêter vsTCPClient...");
                }
            }

            // The reconnect waits two seconds, then calls ConnectPelteMex with priority over any
            // running attempt, non-silent. The auto-reconnect flags are passed in
            // ConnectPelteMex's order, proxy first and command second.
            if (thenReconnect)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetInfosOverlayProperties("\uf110", (Color)Application.Current.Resources["LightShellText"], (Color)Application.Current.Resources["DarkShellText"], "Tentative de connexion en cours...");
                    ShowInfosOverlay();
                    animateInfoImage.StartRotation();
                });
                Thread.Sleep(2000);
                result = ConnectPelteMex(true, true, autoReconnectProxy, autoReconnectCommand, true, false, enableComputersPage);
            }
            else
            {
                // Without reconnect, the overlay reports that no workstation is connected, the
                // computers page opens and the screen is no longer kept on, all inside one
                // main-thread post.
                Device.BeginInvokeOnMainThread(() =>
                {
                    animateInfoImage.StopRotation();
                    SetInfosOverlayProperties("\uf071", (Color)Application.Current.Resources["QuaternaryColor"], "Aucun poste de travail connecté");
                    PushAsyncComputersPage();
                    DeviceDisplay.KeepScreenOn = false;
                });
            }
            return result;
        }

        /// <summary>
        /// Disconnects only the relay proxy. The audio command channel and the TCP client are left
        /// untouched.
        /// </summary>
        public bool DisconnectDatingProxy(bool thenReconnect, bool silentMode = false, bool autoReconnectProxy = false)
        {
            Console.WriteLine("DisconnectDatingProxy()");
            bool result = true;
            if ((App.VSDatingClient != null) && (App.VSDatingClient.IsRunning == true))
            {
                try
                {
                    if (App.VSDatingClientListChangedEventAttached)
                    {
                        App.VSDatingClient.ListChanged -= App.VSDatingClient_ListChanged;
                        App.VSDatingClientListChangedEventAttached = false;
                    }
                    if (vsDatingClientconnectionLostEventAttached)
                    {
                        App.VSDatingClient.ConnectionLost -= VSDatingClient_ConnectionLost;
                        vsDatingClientconnectionLostEventAttached = false;
                    }
                    App.VSDatingClient.Stop();
                }
                catch
                {
                    Console.WriteLine("DisconnectDatingProxy() : Impossible d'arrêter vsDatingClient...");
                }
                App.VSDatingClient = null;
            }

            if (thenReconnect)
            {
                Thread.Sleep(2000);
                // The reconnect is skipped while an audio command connect is running, and result
                // then stays true. The reconnect itself targets the proxy only, at low priority,
                // so it yields and returns false if another ConnectPelteMex attempt is running.
                if (!vsAudioCommandIsConnecting)
                {
                    result = ConnectPelteMex(true, false, autoReconnectProxy, false, false, silentMode, false);
                }
            }
            else
            {
                // In silent mode, the path without reconnect makes no UI change at all.
                if (!silentMode)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        animateInfoImage.StopRotation();
                        SetInfosOverlayProperties("\uf071", (Color)Application.Current.Resources["QuaternaryColor"], "Aucun poste de travail connecté");
                        Console.WriteLine("AFFICHAGE COMPUTERSPAGE - DisconnectVSDatingProxy");
                        PushAsyncComputersPage();
                    });
                    DeviceDisplay.KeepScreenOn = false;
                }
            }

            // true unless a reconnect ran and failed or yielded.
            return result;
        }
    }
}
