/*
 * Sets the audio recorder page's controls for each connection, recording, playback, dictation and
 * insertion mode, and handles the Delete, New/Send, Record, Rewind and retry buttons. Each button
 * handler first waits until a minimum gap has passed since lastActionTimeSpan. It then takes a
 * lock on pelteMexActionsObj_client, calls ResetButtonStates, sets one button field to Down or Up
 * and sends the whole object through vsAudioCommand.SendAction. The Record handlers also drive
 * vsAudioTCPClient: they prepare its configuration, connect within six seconds and start
 * recording, falling back to RecordingPauseMode with an alert when a step fails. The
 * actionAlreadyPending flag and lastActionTimeSpan are shared by all these handlers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.Classes;
using PelteMex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

//----------------------------------------------------------------------------------------

namespace PelteMex.Views
{
    //----------------------------------------------------------------------------------------

    public partial class AudioRecorderPage : ContentPage
    {
        //-----------------------------------------------------------------------------------

        private void LoggedOffMode( )
        {
            // InitialMode( true ) runs first, and the info image rotation is then stopped before
            // the overlay is filled and shown. Unlike InactiveMode, the displayed audio time is
            // not reset here, so it stays as it was.
            InitialMode( true );
            animateInfoImage.StopRotation( );
            SetInfosOverlayProperties( "\uF506", ( Color )Application.Current.Resources[ "QuaternaryColor" ], "Déconnecté" );
            ShowInfosOverlay( true );
        }

        //-----------------------------------------------------------------------------------

        private void InactiveMode( )
        {
            // Same sequence as LoggedOffMode, except that the audio time goes back to zero right
            // after InitialMode and the overlay carries the microphone-off text.
            InitialMode( true );
            SetAudioTime( 0, 0 );
            animateInfoImage.StopRotation( );
            SetInfosOverlayProperties( "\uF131", ( Color )Application.Current.Resources[ "QuaternaryColor" ], "Microphone désactivé" );
            ShowInfosOverlay( true );
        }

        //-----------------------------------------------------------------------------------

        private void ActiveMode( )
        {
            // Gets the page ready for a fresh recording: the time is zeroed and the editing,
            // slider and transport controls are disabled. RecordButton and NewSendButton are not
            // touched here, so they keep whatever state InitialMode and earlier calls gave them.
            InitialMode( true );
            SetAudioTime( 0, 0 );
            DeleteButton.IsEnabled = false;
            InsertOverwriteButton.IsEnabled = false;
            InstDictButton.IsEnabled = false;
            AudioSlider.IsEnabled = false;
            // The chained assignment evaluates right to left, so all three transport buttons
            // receive the same false value in one statement.
            RewindButton.IsEnabled = PlayPauseButton.IsEnabled = ForwardButton.IsEnabled = false;
        }

        //-----------------------------------------------------------------------------------

        private void IsInDictationMode( bool value )
        {
            // One button serves as both New and Send: while dictating it shows the send image,
            // otherwise the new image. Only the image changes; the enabled state and the field
            // sent by its handlers (New) stay the same.
            if( value )
                NewSendButton.Source = base.Resources[ "SendButtonImage" ] as FontImageSource;
            else
                NewSendButton.Source = base.Resources[ "NewButtonImage" ] as FontImageSource;
        }

        //-----------------------------------------------------------------------------------

        [Obsolete("Code déplacé et pris en charge directement dans les cas d'enregistrement/lecture/pause")]
        private void IsWorkFlowDictation( bool value )
        {
            if( value )
            {
                DeleteButton.IsEnabled = false;
            }
            else
            {
                DeleteButton.IsEnabled = true;
            }
        }

        //-----------------------------------------------------------------------------------

        private void RecordingAskedMode( )
        {
            // Differs from RecordingMode only in leaving RecordButton's image unchanged. It
            // applies the stop style and disables the same controls, New/Send included, so nothing
            // else can be pressed from this layout.
            RecordButton.Style = base.Resources[ "StopButtonStyle" ] as Style;
            DeleteButton.IsEnabled = false;
            NewSendButton.IsEnabled = false;
            InsertOverwriteButton.IsEnabled = false;
            InstDictButton.IsEnabled = false;
            AudioSlider.IsEnabled = false;
            RewindButton.IsEnabled = PlayPauseButton.IsEnabled = ForwardButton.IsEnabled = false;
        }

        //-----------------------------------------------------------------------------------

        private void RecordingMode( )
        {
            // RecordButton_Pressed queues this on the main thread in push-to-talk, and
            // RecordButton_Released does the same in standard mode just before connecting. If the
            // connection or start then fails, RecordingPauseMode is queued after it and re-enables
            // the controls this method turns off.
            RecordButton.Source = base.Resources[ "StopButtonImage" ] as FontImageSource;
            RecordButton.Style = base.Resources[ "StopButtonStyle" ] as Style;
            DeleteButton.IsEnabled = false;
            NewSendButton.IsEnabled = false;
            InsertOverwriteButton.IsEnabled = false;
            InstDictButton.IsEnabled = false;
            AudioSlider.IsEnabled = false;
            RewindButton.IsEnabled = PlayPauseButton.IsEnabled = ForwardButton.IsEnabled = false;
        }

        //-----------------------------------------------------------------------------------

        private void PauseAskedMode( )
        {
            // Restores the record and play images and picks the record style from the dictation
            // mode, like RecordingPauseMode, but leaves every other control disabled.
            RecordButton.Source = base.Resources[ "RecordButtonImage" ] as FontImageSource;
            PlayPauseButton.Source = base.Resources[ "PlayButtonImage" ] as FontImageSource;
            // Any mode other than Dictation falls to the instruction record style, the same style
            // InstructionMode applies, so the paused button matches the mode shown by the toggle.
            if( pelteMexActionsObj_client.CurrentVocalDirectDictationMode == BridaLor.PelteMexActionsObj.VocalDirectDictationModes.Dictation )
                RecordButton.Style = base.Resources[ "RecordButtonStyle" ] as Style;
            else
                RecordButton.Style = base.Resources[ "RecordInstButtonStyle" ] as Style;
            DeleteButton.IsEnabled = false;
            NewSendButton.IsEnabled = false;
            InsertOverwriteButton.IsEnabled = false;
            InstDictButton.IsEnabled = false;
            AudioSlider.IsEnabled = false;
            RewindButton.IsEnabled = PlayPauseButton.IsEnabled = ForwardButton.IsEnabled = false;
        }

        //-----------------------------------------------------------------------------------

        private void RecordingPauseMode( )
        {
            // Returns the page to the paused layout after recording. The Record handlers also
            // queue it whenever connecting or starting fails, so it serves as the recovery layout
            // for those errors.
            RecordButton.Source = base.Resources[ "RecordButtonImage" ] as FontImageSource;
            PlayPauseButton.Source = base.Resources[ "PlayButtonImage" ] as FontImageSource;
            if( pelteMexActionsObj_client.CurrentVocalDirectDictationMode == BridaLor.PelteMexActionsObj.VocalDirectDictationModes.Dictation )
                RecordButton.Style = base.Resources[ "RecordButtonStyle" ] as Style;
            else
                RecordButton.Style = base.Resources[ "RecordInstButtonStyle" ] as Style;
            // Only one of the two buttons is enabled, and the other is not assigned at all, so it
            // keeps its previous state; after RecordingMode or PauseAskedMode that state is
            // disabled. Example: with IsWorkFlowDictation true, InstDictButton becomes enabled
            // while DeleteButton stays disabled.
            if( pelteMexActionsObj_client.IsWorkFlowDictation )
            {
                InstDictButton.IsEnabled = true;
            }
            else
            {
                DeleteButton.IsEnabled = true;
            }
            // Insert/Overwrite is only turned on for Correction recognition. For any other type it
            // is left as it was, which after the recording modes means disabled.
            if( pelteMexActionsObj_client.RecognitionType == BridaLor.PelteMexActionsObj.RecognitionTypes.Correction )
            {
                InsertOverwriteButton.IsEnabled = true;
            }
            NewSendButton.IsEnabled = true;
            AudioSlider.IsEnabled = true;
            RewindButton.IsEnabled = PlayPauseButton.IsEnabled = ForwardButton.IsEnabled = true;
        }

        //-----------------------------------------------------------------------------------

        private void PlayingMode( )
        {
            // Playing, fast-forwarding and rewinding all show the pause image on PlayPauseButton.
            // These three methods change nothing else, so enabled states stay as they were.
            PlayPauseButton.Source = base.Resources[ "PauseButtonImage" ] as FontImageSource;
        }

        //-----------------------------------------------------------------------------------

        private void FastForwardingMode( )
        {
            PlayPauseButton.Source = base.Resources[ "PauseButtonImage" ] as FontImageSource;
        }

        //-----------------------------------------------------------------------------------

        private void RewindingMode( )
        {
            PlayPauseButton.Source = base.Resources[ "PauseButtonImage" ] as FontImageSource;
        }

        //-----------------------------------------------------------------------------------

        private void DictationMode( )
        {
            // The instruction/dictation toggle shows the image of the other mode: in Dictation it
            // displays the instruction image, and InstructionMode swaps it back.
            InstDictButton.Source = base.Resources[ "InstructionButtonImage" ] as FontImageSource;
            RecordButton.Style = base.Resources[ "RecordButtonStyle" ] as Style;
            AudioSlider.MinimumTrackColor = ( Color )Application.Current.Resources[ "Primary" ];
            // The chained assignment gives all twelve vmb rectangles the same dictation style. A
            // rectangle left out of this chain, or out of the matching chain in InstructionMode,
            // would not follow the mode colour. The as cast yields null if the resource is not a
            // Style.
            vmb1.Style = vmb2.Style = vmb3.Style = vmb4.Style = vmb5.Style = vmb6.Style = vmb7.Style = vmb8.Style = vmb9.Style = vmb10.Style = vmb11.Style = vmb12.Style = base.Resources[ "DictationRectStyle" ] as Style;
            // The tooltip appears only while IsInDictation is true, so calling this during setup
            // outside a dictation changes the look without any message.
            if( pelteMexActionsObj_client.IsInDictation )
                ShowToolTip( "Mode dictée" );
        }

        //-----------------------------------------------------------------------------------

        private void InstructionMode( )
        {
            // Mirror of DictationMode: the toggle shows the dictation image, and the record style,
            // slider track colour and twelve rectangles switch to the instruction resources.
            InstDictButton.Source = base.Resources[ "DictationButtonImage" ] as FontImageSource;
            RecordButton.Style = base.Resources[ "RecordInstButtonStyle" ] as Style;
            AudioSlider.MinimumTrackColor = ( Color )Application.Current.Resources[ "SenaryColor" ];
            vmb1.Style = vmb2.Style = vmb3.Style = vmb4.Style = vmb5.Style = vmb6.Style = vmb7.Style = vmb8.Style = vmb9.Style = vmb10.Style = vmb11.Style = vmb12.Style = base.Resources[ "InstructionRectStyle" ] as Style;
            if( pelteMexActionsObj_client.IsInDictation )
                ShowToolTip( "Mode instruction" );
        }

        //-----------------------------------------------------------------------------------

        private void InsertionMode( )
        {
            // Unlike the instruction/dictation toggle, this button shows the image named after the
            // current mode. The tooltip again appears only during a dictation.
            InsertOverwriteButton.Source = base.Resources[ "InsertionButtonImage" ] as FontImageSource;
            if( pelteMexActionsObj_client.IsInDictation )
                ShowToolTip( "Mode insertion" );
        }

        //-----------------------------------------------------------------------------------

        private void OverwriteMode( )
        {
            InsertOverwriteButton.Source = base.Resources[ "OverwriteButtonImage" ] as FontImageSource;
            if( pelteMexActionsObj_client.IsInDictation )
                ShowToolTip( "Mode écrasement" );
        }

        //-----------------------------------------------------------------------------------

        private void InfoRetryButton_Released( object sender , EventArgs e )
        {
            // Simule un retour du Thread UI avec yield ( 1/2 seconde )
            Thread retry = new Thread( ( ) =>
                {
                    // The half-second sleep runs on the new thread, so the handler returns at once
                    // and ConnectPelteMex is called from that worker thread, not the UI thread.
                    // Each release starts its own thread, so repeated releases lead to repeated
                    // ConnectPelteMex calls.
                    Thread.Sleep( 500 );
                    // The seven boolean flags are passed as they are; their meaning is defined by
                    // ConnectPelteMex.
                    ConnectPelteMex( true , true , true , true , true , false , true );
                } );
            // No reference to the Thread is kept, so nothing can wait on or stop the retry once it
            // has started.
            retry.Start( );
        }

        //-----------------------------------------------------------------------------------

        private void DeleteButton_Pressed( object sender , EventArgs e )
        {
            // A handler already spinning in the wait loop below has set actionAlreadyPending, so
            // this event is dropped rather than queued. The flag is shared by every button handler
            // here, so a wait in one handler blocks events of the others.
            if( actionAlreadyPending )
                return;
            // In the NotReady state nothing is sent and only a warning is written; the flag and
            // lastActionTimeSpan are left untouched.
            if( pelteMexActionsObj_client.CurrentVocalDirectState != BridaLor.PelteMexActionsObj.VocalDirectStates.NotReady )
            {
                // Spaces commands by at least 100 ms: the loop sleeps 1 ms at a time until 100 ms
                // have passed since lastActionTimeSpan. Example: a previous send at t=0 and a
                // press at t=30 ms loop about 70 times. A press at t=150 ms skips the loop, so
                // actionAlreadyPending is never raised.
                while( DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds( 100 ) )
                {
                    actionAlreadyPending = true;
                    Thread.Sleep( 1 );
                }
                // Cleared once the gap is reached and before sending, so an event arriving during
                // the send itself is not turned away by the flag.
                actionAlreadyPending = false;
                try
                {
                    // The lock keeps the reset, the button assignment and SendAction together, so
                    // no other thread locking the same object can change its fields between them.
                    // ResetButtonStates runs before the assignment, so it cannot clear Delete Down
                    // before the send.
                    lock( pelteMexActionsObj_client )
                    {
                        ResetButtonStates( );
                        pelteMexActionsObj_client.Delete = BridaLor.PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction( pelteMexActionsObj_client );
                    }
                    // Stamped only after a successful send. If SendAction throws, the catch only
                    // logs, and the next command is not delayed by this attempt.
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine( "UI : SEND : Delete Down" );
                }
                catch( Exception ex )
                {
                    Console.WriteLine( "UI : ERR : failed to send command (Delete Down) : " + ex.Message );
                }
            }
            else
                Console.WriteLine( "WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady" );
        }

        //-----------------------------------------------------------------------------------

        private void DeleteButton_Released( object sender , EventArgs e )
        {
            if( actionAlreadyPending )
                return;
            // Same guard, 100 ms wait and locked send as DeleteButton_Pressed, with Delete set to
            // Up.
            if( pelteMexActionsObj_client.CurrentVocalDirectState != BridaLor.PelteMexActionsObj.VocalDirectStates.NotReady )
            {
                while( DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds( 100 ) )
                {
                    actionAlreadyPending = true;
                    Thread.Sleep( 1 );
                }
                actionAlreadyPending = false;
                try
                {
                    lock( pelteMexActionsObj_client )
                    {
                        ResetButtonStates( );
                        pelteMexActionsObj_client.Delete = BridaLor.PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction( pelteMexActionsObj_client );
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine( "UI : SEND : Delete Up" );
                }
                catch( Exception ex )
                {
                    Console.WriteLine( "UI : ERR : failed to send command (Delete Up) : " + ex.Message );
                }
            }
            else
                Console.WriteLine( "WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady" );
        }

        //-----------------------------------------------------------------------------------

        private void NewSendButton_Pressed( object sender , EventArgs e )
        {
            if( actionAlreadyPending )
                return;
            // New/Send follows the Delete pattern with the same 100 ms gap and sets the New field.
            // The image set by IsInDictationMode does not change which field is sent.
            if( pelteMexActionsObj_client.CurrentVocalDirectState != BridaLor.PelteMexActionsObj.VocalDirectStates.NotReady )
            {
                while( DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds( 100 ) )
                {
                    actionAlreadyPending = true;
                    Thread.Sleep( 1 );
                }
                actionAlreadyPending = false;
                try
                {
                    lock( pelteMexActionsObj_client )
                    {
                        ResetButtonStates( );
                        pelteMexActionsObj_client.New = BridaLor.PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction( pelteMexActionsObj_client );
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine( "UI : SEND : New Down" );
                }
                catch( Exception ex )
                {
                    Console.WriteLine( "UI : ERR : failed to send command (New Down) : " + ex.Message );
                }
            }
            else
                Console.WriteLine( "WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady" );
        }

        //-----------------------------------------------------------------------------------

        private void NewSendButton_Released( object sender , EventArgs e )
        {
            if( actionAlreadyPending )
                return;
            if( pelteMexActionsObj_client.CurrentVocalDirectState != BridaLor.PelteMexActionsObj.VocalDirectStates.NotReady )
            {
                // Up is sent apart from Down and is held to the same gap. A quick tap therefore
                // sends New Up no sooner than about 100 ms after a successful New Down.
                while( DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds( 100 ) )
                {
                    actionAlreadyPending = true;
                    Thread.Sleep( 1 );
                }
                actionAlreadyPending = false;
                try
                {
                    lock( pelteMexActionsObj_client )
                    {
                        ResetButtonStates( );
                        pelteMexActionsObj_client.New = BridaLor.PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction( pelteMexActionsObj_client );
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine( "UI : SEND : New Up" );
                }
                catch( Exception ex )
                {
                    Console.WriteLine( "UI : ERR : failed to send command (New Up) : " + ex.Message );
                }
            }
            else
                Console.WriteLine( "WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady" );
        }

        //-----------------------------------------------------------------------------------

        private void RecordButton_Pressed( object sender , EventArgs e )
        {
            if( actionAlreadyPending )
                return;
            if( pelteMexActionsObj_client.CurrentVocalDirectState != BridaLor.PelteMexActionsObj.VocalDirectStates.NotReady )
            {
                // Record uses a 200 ms gap instead of 100 ms. Example: last send at t=0 and a
                // press at t=50 ms waits about 150 ms before Record Down is sent.
                while( DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds( 200 ) )
                {
                    actionAlreadyPending = true;
                    Thread.Sleep( 1 );
                }
                actionAlreadyPending = false;
                try
                {
                    lock( pelteMexActionsObj_client )
                    {
                        ResetButtonStates( );
                        pelteMexActionsObj_client.Record = BridaLor.PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction( pelteMexActionsObj_client );
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine( "UI : SEND : Record Down" );
                }
                catch( Exception ex )
                {
                    Console.WriteLine( "UI : ERR : failed to send command (Record Down) : " + ex.Message );
                }

                // Si on est en push to talk alors il faut démarrer l'enregistrement audio
                if( pelteMexActionsObj_client.IsPushtoTalk )
                {
                    // The push-to-talk block runs even if sending Record Down failed, because the
                    // catch above does not return. RecordingMode is queued with
                    // BeginInvokeOnMainThread because Xamarin.Forms layout changes run on the main
                    // thread, while this handler goes on to connect.
                    Device.BeginInvokeOnMainThread( ( ) =>
                    {
                        RecordingMode( );
                    } );
                    // Si aucun client connecté n'existe et que le serveur indique qu'il est prêt alors :
                    if( !vsAudioTCPClient.IsClientConnected && vsAudioTCPClient.IsReadyForConnection && !vsAudioTCPClient.IsRecording )
                    {
                        Console.WriteLine( "UI : INFO :Lancement de l'enregistrement (push-to-talk)" );
                        // Before each connection attempt, the configuration is prepared from the
                        // default computer's address, the default site's audio port, the page's
                        // jitter value and its jitter flag as passthrough.
                        vsAudioTCPClient.PrepareTCPConfig( App.DefaultComputer.VocalDirectPcIP , App.DefaultSite.AudioPort , playerJitterValue , isPassthrough: playerJitterEnabled );
                        // Simulation d'un TrySomething
                        // On essaye d'établir la connexion, et si au bout de 6 secondes on a rien ou un refus, on annule tout
                        if( !Task.Run( ( ) => vsAudioTCPClient.ConnectClient( ) ).Wait( TimeSpan.FromSeconds( 6 ) ) || !vsAudioTCPClient.IsClientConnected )
                        {
                            // On essaye de se déconnecter par sécurité
                            try
                            {
                                // Any exception from DisconnectClient is swallowed so the failure
                                // path always reaches the reset and UI update below. Task.Wait
                                // with a timeout does not cancel ConnectClient, which may still be
                                // running at this point.
                                vsAudioTCPClient.DisconnectClient( );
                            }
                            catch
                            {
                            }
                            // IsReadyForConnection goes back to true so that the next Record press
                            // takes the connect branch again instead of the not-ready branch.
                            vsAudioTCPClient.IsReadyForConnection = true;
                            // Label, alert and RecordingPauseMode are queued on the main thread,
                            // and the return skips the success log. The task from DisplayAlert is
                            // discarded, so the handler does not wait for the user to close it.
                            Device.BeginInvokeOnMainThread( ( ) =>
                            {
                                StateLabel.Text = "Stop (erreur à l'enregistrement)";
                                _ = DisplayAlert( "Echec de l'enregistrement" , "Impossible d'établir la connexion avec le serveur" , "Ok" );
                                RecordingPauseMode( );
                            } );
                            return;
                        }
                        // On essaye de démarrer l'enregistrement audio
                        try
                        {
                            // StartRecording is called with the arguments true and 3000. Any
                            // exception leads to the same pause layout, with an alert about the
                            // failed audio start.
                            vsAudioTCPClient.StartRecording( true , 3000 );
                        }
                        catch
                        {
                            Device.BeginInvokeOnMainThread( ( ) =>
                            {
                                StateLabel.Text = "Stop (Erreur à l'enregistrement)";
                                _ = DisplayAlert( "Echec de l'enregistrement" , "Impossible de lancer l'enregistrement audio" , "Ok" );
                                RecordingPauseMode( );
                            } );
                            return;
                        }
                        Console.WriteLine( "UI : INFO :Enregistrement lancé (push-to-talk)" );
                        // Si un client existe déjà ou que le serveur n'est pas prêt alors :
                    }
                    else
                    {
                        // Not connected and not ready: nothing is recorded, the layout goes back to
                        // pause and the handler leaves, while the Record Down command has already
                        // been sent above.
                        if( !vsAudioTCPClient.IsClientConnected && !vsAudioTCPClient.IsReadyForConnection && !vsAudioTCPClient.IsRecording )
                        {
                            Console.WriteLine( "UI : INFO :Annulé - Le serveur audio n'est pas prêt" );
                            Device.BeginInvokeOnMainThread( ( ) =>
                            {
                                RecordingPauseMode( );
                            } );
                            return;
                        }
                        else
                        {
                            // Any flag combination not caught by the two tests above ends here,
                            // for example a client that is already connected. StartRecording is
                            // called without a new connection.
                            Console.WriteLine( "UI : INFO :Annulé - L'enregistrement est déjà en cours" );
                            // On essaye de démarrer l'enregistrement audio
                            try
                            {
                                vsAudioTCPClient.StartRecording( true , 3000 );
                            }
                            catch
                            {
                                Device.BeginInvokeOnMainThread( ( ) =>
                                {
                                    StateLabel.Text = "Stop (Erreur à l'enregistrement)";
                                    _ = DisplayAlert( "Echec de l'enregistrement" , "Impossible de lancer l'enregistrement audio" , "Ok" );
                                    RecordingPauseMode( );
                                } );
                                return;
                            }
                            Console.WriteLine( "UI : INFO :Déjà connecté - Enregistrement lancé" );
                        }
                    }
                }
            }
            else
                Console.WriteLine( "WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady" );
        }

        //-----------------------------------------------------------------------------------

        private void RecordButton_Released( object sender , EventArgs e )
        {
            if( actionAlreadyPending )
                return;
            if( pelteMexActionsObj_client.CurrentVocalDirectState != BridaLor.PelteMexActionsObj.VocalDirectStates.NotReady )
            {
                // The same 200 ms gap applies as in RecordButton_Pressed. Here, however, the
                // recording work runs before Record Up is sent, the reverse of the order used for
                // Down.
                while( DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds( 200 ) )
                {
                    actionAlreadyPending = true;
                    Thread.Sleep( 1 );
                }
                actionAlreadyPending = false;
                // Si on est en push to talk alors il faut stopper l'enregistrement audio
                if( pelteMexActionsObj_client.IsPushtoTalk )
                {
                    // In push-to-talk, only the label changes, and only when a client is
                    // connected. No vsAudioTCPClient call is made before Record Up is sent below.
                    if( vsAudioTCPClient.IsClientConnected )
                    {
                        Console.WriteLine( "UI : INFO :Arrêt de l'enregistrement demandé (push-to-talk)" );
                        Device.BeginInvokeOnMainThread( ( ) =>
                        {
                            StateLabel.Text = "Arrêt de l'enregistrement";
                        } );
                    }
                }
                // Si on est en mode non-push to talk et qu'une connexion existe déjà alors on arrete l'enregistrement
                else
                {
                    // In standard mode with a connection already open, the release only relabels.
                    // Without one, it starts a recording, so in standard mode the release, not the
                    // press, begins recording.
                    if( vsAudioTCPClient.IsClientConnected )
                    {
                        Console.WriteLine( "UI : INFO :Arrêt de l'enregistrement demandé (standard)" );
                        Device.BeginInvokeOnMainThread( ( ) =>
                        {
                            StateLabel.Text = "Arrêt de l'enregistrement";
                        } );
                        // Si on est en mode non-push to talk et qu'aucune connexion n'est déjà établie alors :
                    }
                    else
                    {
                        // Same connect-then-start sequence as the push-to-talk branch of
                        // RecordButton_Pressed, including the 6-second limit and the reset of
                        // IsReadyForConnection on failure.
                        if( !vsAudioTCPClient.IsClientConnected && vsAudioTCPClient.IsReadyForConnection && !vsAudioTCPClient.IsRecording )
                        {
                            Device.BeginInvokeOnMainThread( ( ) =>
                            {
                                RecordingMode( );
                            } );
                            Console.WriteLine( "UI : INFO :Lancement de l'enregistrement (standard)" );
                            vsAudioTCPClient.PrepareTCPConfig( App.DefaultComputer.VocalDirectPcIP , App.DefaultSite.AudioPort , playerJitterValue , isPassthrough: playerJitterEnabled );
                            // Simulation d'un TrySomething
                            // On essaye d'établir la connexion, et si au bout de 6 secondes on a rien ou un refus, on annule tout
                            if( !Task.Run( ( ) => vsAudioTCPClient.ConnectClient( ) ).Wait( TimeSpan.FromSeconds( 6 ) ) || !vsAudioTCPClient.IsClientConnected )
                            {
                                // On essaye de se déconnecter par sécurité
                                try
                                {
                                    vsAudioTCPClient.DisconnectClient( );
                                }
                                catch
                                {
                                }
                                vsAudioTCPClient.IsReadyForConnection = true;
                                Device.BeginInvokeOnMainThread( ( ) =>
                                {
                                    StateLabel.Text = "Stop (erreur à l'enregistrement)";
                                    _ = DisplayAlert( "Echec de l'enregistrement" , "Impossible d'établir la connexion avec le serveur" , "Ok" );
                                    RecordingPauseMode( );
                                } );
                                // Returning here also skips the Record Up send at the end, so a
                                // failed connection sends no Up for this release.
                                return;
                            }
                            // On essaye de démarrer l'enregistrement audio
                            try
                            {
                                vsAudioTCPClient.StartRecording( true , 3000 );
                            }
                            catch
                            {
                                Device.BeginInvokeOnMainThread( ( ) =>
                                {
                                    StateLabel.Text = "Stop (Erreur à l'enregistrement)";
                                    _ = DisplayAlert( "Echec de l'enregistrement" , "Impossible d'établir la connexion avec le serveur" , "Ok" );
                                    RecordingPauseMode( );
                                } );
                                return;
                            }
                            Console.WriteLine( "UI : INFO :Enregistrement lancé (standard)" );
                            // Si le serveur n'est pas ready et qu'il n'y a pas de connexion alors :
                        }
                        else
                        {
                            // Not connected and not ready: the case is only logged. RecordingMode
                            // was not queued on this path, so the layout stays unchanged, and
                            // Record Up is still sent below.
                            if( !vsAudioTCPClient.IsClientConnected && !vsAudioTCPClient.IsReadyForConnection && !vsAudioTCPClient.IsRecording )
                            {
                                Console.WriteLine( "UI : INFO :Annulé - Le serveur audio n'est pas prêt" );
                            }
                            else
                            {
                                // Other flag combinations start recording on the existing
                                // connection state without reconnecting, as in
                                // RecordButton_Pressed.
                                Console.WriteLine( "UI : INFO : Déjà connecté Lancement de l'enregistrement" );
                                // On essaye de démarrer l'enregistrement audio
                                try
                                {
                                    vsAudioTCPClient.StartRecording( true , 3000 );
                                }
                                catch
                                {
                                    Device.BeginInvokeOnMainThread( ( ) =>
                                    {
                                        StateLabel.Text = "Stop (Erreur à l'enregistrement)";
                                        _ = DisplayAlert( "Echec de l'enregistrement" , "Impossible d'établir la connexion avec le serveur" , "Ok" );
                                        RecordingPauseMode( );
                                    } );
                                    return;
                                }
                                Console.WriteLine( "UI : INFO :Enregistrement lancé" );
                            }
                        }
                    }
                }
                // On envoi les commandes au serveur
                try
                {
                    // Record Up is sent under the lock only after the branches above finish
                    // without returning. lastActionTimeSpan is then stamped, so the next Record
                    // handler waits 200 ms from here.
                    lock( pelteMexActionsObj_client )
                    {
                        ResetButtonStates( );
                        pelteMexActionsObj_client.Record = BridaLor.PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction( pelteMexActionsObj_client );
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine( "UI : SEND : Record Up" );
                }
                catch( Exception ex )
                {
                    Console.WriteLine( "UI : ERR : failed to send command (Record Up) : " + ex.Message );
                }
            }
            else
                Console.WriteLine( "WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady" );
        }

        //-----------------------------------------------------------------------------------

        private void RewindButton_Pressed( object sender , EventArgs e )
        {
            if( actionAlreadyPending )
                return;
            // Rewind uses the same guard, 100 ms wait and locked send as the Delete handlers and
            // sets FastRewind to Down. The page layout is not changed by this handler.
            if( pelteMexActionsObj_client.CurrentVocalDirectState != BridaLor.PelteMexActionsObj.VocalDirectStates.NotReady )
            {
                while( DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds( 100 ) )
                {
                    actionAlreadyPending = true;
                    Thread.Sleep( 1 );
                }
                actionAlreadyPending = false;
                try
                {
                    lock( pelteMexActionsObj_client )
                    {
                        ResetButtonStates( );
                        pelteMexActionsObj_client.FastRewind = BridaLor.PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction( pelteMexActionsObj_client );
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine( "UI : SEND : FastRewind Down" );
                }
                catch( Exception ex )
                {
                    Console.WriteLine( "UI : ERR : failed to send command (FastRewind Down) : " + ex.Message );
                }
            }
            else
                Console.WriteLine( "WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady" );
        }
    }
    //----------------------------------------------------------------------------------------
}
//----------------------------------------------------------------------------------------
