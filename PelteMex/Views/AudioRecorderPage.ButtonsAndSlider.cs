/*
 * Turns presses and releases of the recorder page's transport buttons, and the end of a slider
 * drag, into commands sent through vsAudioCommand. Each button handler and the drag handler take
 * the same path: drop the event if another handler is still waiting, refuse to send while the
 * client's CurrentVocalDirectState is NotReady, and wait until at least 100 ms have passed since
 * lastActionTimeSpan. Then, under a lock on pelteMexActionsObj_client, they reset the button
 * states, set one field and send the whole object. lastActionTimeSpan and actionAlreadyPending are
 * shared by all handlers, so sends from different buttons are spaced apart together.
 * MilliSecondsToHms formats the slider position for AudioPositionLabel.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using BridaLor;
using PelteMex.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelteMex.Views
{
    public partial class AudioRecorderPage : ContentPage
    {
        /// <summary>
        /// Sends FastRewind as Up. The steps below are the same in every handler of this file, so
        /// they are traced here once.
        /// </summary>
        private void RewindButton_Released(object sender, EventArgs e)
        {
            // A true flag means a handler is inside its waiting loop; this event is then dropped,
            // not queued, so the button state it carried is never sent.
            if (actionAlreadyPending) { return; }

            // No command is built or sent while the client reports NotReady; the event only
            // produces the warning in the else branch.
            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                // Keeps sends at least 100 ms apart. Example: if the last send was 30 ms ago, the
                // loop sleeps in 1 ms steps for about 70 ms more; if 100 ms or more have passed,
                // the body never runs and the flag is never set. Thread.Sleep blocks the thread
                // that raised the event for the whole wait.
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                // Cleared once the wait ends, so events arriving after this point are accepted
                // again.
                actionAlreadyPending = false;

                try
                {
                    // Locking the shared client object keeps the reset, the field write and
                    // SendAction together; other code that locks the same object cannot run
                    // between these three steps.
                    lock (pelteMexActionsObj_client)
                    {
                        // The reset runs before the single field is set, so it cannot undo the new
                        // button state.
                        ResetButtonStates();
                        pelteMexActionsObj_client.FastRewind = PelteMexActionsObj.VocalDirectButtonStates.Up;
                        // The whole client object is passed to SendAction, not only the field
                        // changed just above.
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    // Stamped only after SendAction returns; if it throws, the catch skips this
                    // line and the next event does not have to wait.
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : FastRewind Up");
                }
                catch (Exception ex)
                {
                    // Failures are written to the console and swallowed; no retry is made and the
                    // page shows nothing.
                    Console.WriteLine("UI : ERR : failed to send command (FastRewind Up) : " + ex.Message);
                }
            }
            else
            {
                // Logged for each rejected event; nothing is kept to be sent once the client
                // becomes ready.
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends PlayPause as Down; PlayPauseButton_Released sends the matching Up as a separate
        /// command.
        /// </summary>
        private void PlayPauseButton_Pressed(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                // A release arriving less than 100 ms after this send waits in its own loop, so
                // the Up goes out later as its own command and is not merged into this Down.
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.PlayPause = PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : PlayPause Down");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (PlayPause Down) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends PlayPause as Up. If this event arrives while a handler is waiting, it is dropped
        /// by the check below and no Up follows the earlier Down.
        /// </summary>
        private void PlayPauseButton_Released(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.PlayPause = PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : PlayPause Up");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (PlayPause Up) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends FastForward as Down; ForwardButton_Released sends the matching Up.
        /// </summary>
        private void ForwardButton_Pressed(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        // Only FastForward is set before the send; the reset above has already
                        // run.
                        pelteMexActionsObj_client.FastForward = PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : FastForward Down");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (FastForward Down) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends FastForward as Up, subject to the same shared 100 ms spacing as every other
        /// button.
        /// </summary>
        private void ForwardButton_Released(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.FastForward = PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : FastForward Up");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (FastForward Up) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends InsertOverWrite as Down; InsertOverwriteButton_Released sends the matching Up.
        /// </summary>
        private void InsertOverwriteButton_Pressed(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.InsertOverWrite = PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : InsertOverwrite Down");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (InsertOverwrite Down) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends InsertOverWrite as Up, after the same pending check, ready check and spacing as
        /// the press.
        /// </summary>
        private void InsertOverwriteButton_Released(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.InsertOverWrite = PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : InsertOverwrite Up");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (InsertOverwrite Up) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends InstructionDictation as Down; InstDictButton_Released sends the matching Up.
        /// </summary>
        private void InstDictButton_Pressed(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.InstructionDictation = PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : InstructionDictation Down");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (InstructionDictation Down) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends InstructionDictation as Up once the press command is at least 100 ms old.
        /// </summary>
        private void InstDictButton_Released(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.InstructionDictation = PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : InstructionDictation Up");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (InstructionDictation Up) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends Cancel as Down; CancelButton_Released sends the matching Up.
        /// </summary>
        private void CancelButton_Pressed(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.Cancel = PelteMexActionsObj.VocalDirectButtonStates.Down;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : Cancel Down");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (Cancel Down) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends Cancel as Up; like every handler here it is dropped while another handler is
        /// waiting.
        /// </summary>
        private void CancelButton_Released(object sender, EventArgs e)
        {
            if (actionAlreadyPending) { return;}

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        pelteMexActionsObj_client.Cancel = PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : Cancel Up");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (Cancel Up) : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }
        }

        /// <summary>
        /// Sends the slider position when a drag ends, writing it to the dictation or the
        /// instruction position depending on the client's current mode. The label is refreshed even
        /// when the client is NotReady, but not when the event is dropped as pending.
        /// </summary>
        private void AudioSlider_DragCompleted(object sender, EventArgs e)
        {
            // Read before the pending check and truncated toward zero, so a slider value of
            // 12345.9 is sent as 12345; the value is treated as milliseconds, as the label
            // formatting below shows.
            long value = (long)((Slider)sender).Value;

            // This early return skips the label refresh and leaves lockAudioPosition unchanged.
            if (actionAlreadyPending) { return; }

            if (pelteMexActionsObj_client.CurrentVocalDirectState != PelteMexActionsObj.VocalDirectStates.NotReady)
            {
                while (DateTime.Now - lastActionTimeSpan < TimeSpan.FromMilliseconds(100))
                {
                    actionAlreadyPending = true;
                    Thread.Sleep(1);
                }
                actionAlreadyPending = false;

                try
                {
                    // Set before the lock and cleared only at the end of the method, so it stays
                    // true across the send and the label refresh. On a NotReady client it is never
                    // set here but is still cleared below.
                    lockAudioPosition = true;
                    lock (pelteMexActionsObj_client)
                    {
                        ResetButtonStates();
                        // Any mode other than Dictation writes the instruction position, so
                        // exactly one of the two positions changes per drag.
                        if (pelteMexActionsObj_client.CurrentVocalDirectDictationMode == PelteMexActionsObj.VocalDirectDictationModes.Dictation)
                        {
                            pelteMexActionsObj_client.DictationAudioPosition = value;
                        }
                        else
                        {
                            pelteMexActionsObj_client.InstructionAudioPosition = value;
                        }
                        // AudioPositionChanged is given Up, the same state the buttons use for a
                        // release.
                        pelteMexActionsObj_client.AudioPositionChanged = PelteMexActionsObj.VocalDirectButtonStates.Up;
                        vsAudioCommand.SendAction(pelteMexActionsObj_client);
                    }
                    lastActionTimeSpan = DateTime.Now;
                    Console.WriteLine("UI : SEND : New AudioPosition (" + value.ToString() + ")");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UI : ERR : failed to send command (AudioPosition " + value.ToString() + ") : " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("WARN :: Envoi de la commande impossible : VocalDirectStates = NotReady");
            }

            // Reads the AudioSlider field rather than the truncated value sent above.
            // Convert.ToInt64 rounds to the nearest whole number, so 12345.9 shows as 12346 ms
            // while 12345 was sent; both give the same mm:ss text unless the value straddles a
            // second boundary.
            AudioPositionLabel.Text = MilliSecondsToHms(Convert.ToInt64(AudioSlider.Value));
            lockAudioPosition = false;
        }

        /// <summary>
        /// Raising this handler does nothing; the Obsolete attribute makes the compiler warn
        /// wherever code refers to it. In this file slider positions are sent only from
        /// AudioSlider_DragCompleted.
        /// </summary>
        [Obsolete(message: "Risque de bouclage")]
        private void AudioSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Converti une durée en milliseconde en sous le format hh:mm:ss ou mm:ss si &lt; 1h
        /// </summary>
        private string MilliSecondsToHms(long timeInMs)
        {
            // Below 3,600,000 ms (one hour) only minutes and seconds are shown: 90,500 ms gives
            // 01:30, and the leftover 500 ms is dropped. From one hour up, 3,723,000 ms gives
            // 01:02:03. The duration becomes the ticks of a DateTime counted from its minimum
            // date, so HH is the hour of the day and 25 hours print as 01:00:00. A negative input
            // makes the DateTime constructor throw.
            return timeInMs < 3600000 ? new DateTime(TimeSpan.FromMilliseconds(timeInMs).Ticks).ToString("mm:ss") : new DateTime(TimeSpan.FromMilliseconds(timeInMs).Ticks).ToString("HH:mm:ss");
        }
    }
}
