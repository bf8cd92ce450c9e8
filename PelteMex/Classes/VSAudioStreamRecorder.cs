/*
 * Wraps a platform audio recorder obtained through the Xamarin.Forms DependencyService. It starts
 * and stops that recorder and passes each captured byte buffer on to subscribers, together with a
 * 0–100 peak level computed from the same buffer. The constructor initializes the recorder and
 * hooks its events before any other call. StartRecording retries once after reinitializing the
 * recorder, and it raises RecordFailed only if that retry also throws.
 */
using NAudio.Wave;
using System;
using System.Buffers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelteMex.Classes
{
    public class VSAudioStreamRecorder
    {
        readonly int bufferSize;

        public delegate void RecordFailedEventHandler();
        /// <summary>
        /// Looked up again on every access rather than stored, and every member of the class goes
        /// through this property.
        /// </summary>
        private IAudioStreamRecorder AudioStreamRecorder => DependencyService.Get<IAudioStreamRecorder>();
        public bool IsRecording => AudioStreamRecorder.IsRecording;

        public event EventHandler<byte[]> OnWAVBufferReady;
        public event EventHandler<Int32> OnAudioPeakChanged;
        public event RecordFailedEventHandler RecordFailed;

        public int BufferSize => bufferSize;

        public VSAudioStreamRecorder()
        {
            AudioStreamRecorder.InitializeRecorder(16000);
            // Captured once after the first initialization; the reinitialization in StartRecording
            // does not refresh it.
            bufferSize = AudioStreamRecorder.BufferSize;

            AudioStreamRecorder.OnAudioBuffer += AudioStreamRecorder_OnAudioBuffer;
            AudioStreamRecorder.OnActiveChanged += AudioStreamRecorder_OnActiveChanged;
            AudioStreamRecorder.OnException += AudioStreamRecorder_OnException;
        }

        private void AudioStreamRecorder_OnException(object sender, Exception exception)
        {
        }

        private void AudioStreamRecorder_OnActiveChanged(object sender, bool active)
        {
        }

        /// <summary>
        /// The raw buffer goes out unchanged before the peak event fires for that same buffer, so a
        /// subscriber to both events sees them in that order.
        /// </summary>
        private void AudioStreamRecorder_OnAudioBuffer(object sender, byte[] buffer)
        {
            OnWAVBufferReady?.Invoke(this, buffer);
            OnAudioPeakChanged?.Invoke(this, GetPeakMono(buffer));
        }

        public void StartRecording()
        {
            Console.WriteLine("PCL : CALL : StartRecording()");
            try
            {
                if (!AudioStreamRecorder.IsRecording)
                {
                    AudioStreamRecorder.StartRecording();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("ERR : StartRecording() : " + exception.Message);
                try
                {
                    Console.WriteLine("TRY : StartRecording() : Tentative de réinitialisation de l'AudioStreamRecorder");
                    AudioStreamRecorder.InitializeRecorder(16000);
                    if (!AudioStreamRecorder.IsRecording)
                    {
                        AudioStreamRecorder.StartRecording();
                    }
                }
                catch (Exception exception2)
                {
                    Console.WriteLine("ERR : StartRecording() : Réinitialisation échouée : " + exception2.Message);
                    RecordFailed?.Invoke();
                    return;
                }
            }
        }
        public void StopRecording()
        {
            Console.WriteLine("PCL : CALL : StopRecording()");
            try
            {
                if (AudioStreamRecorder.IsRecording)
                {
                    AudioStreamRecorder.StopRecording();
                    // After a real stop the level is set to 1 rather than 0. Nothing is raised if
                    // the recorder was not running.
                    OnAudioPeakChanged?.Invoke(this, 1);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("ERR : StopRecordAudio() : " + exception.Message);
            }
        }
        /// <summary>
        /// Reads one Int16 at every 16th byte offset and keeps the largest value, starting from 0.
        /// Because of that start, only positive samples raise the peak, and silence or all-negative
        /// input gives 0. Example: a sampled maximum of 16384 gives 16384 / 32767 ≈ 0.50, which
        /// becomes 50.
        /// </summary>
        private static int GetPeakMono(byte[] buffer)
        {
            var max = 0;
            float maxTheoretical = 32767f;
            var sampleStep = 16;

            for (var index = 0; index < buffer.Length; index += sampleStep)
            {
                var beforeConvert = BitConverter.ToInt16(buffer, index);
                max = Math.Max(max, beforeConvert);
            }
            var maxPeak = max / maxTheoretical;

            return GetPeakPercentage(maxPeak);
        }

        /// <summary>
        /// The cast truncates toward zero, so 0.999 with 100 bars gives 99. Only a full-scale 32767
        /// sample reaches 100.
        /// </summary>
        static Int32 GetPeakPercentage(double fraction, Int32 barCount = 100) => (Int32)(barCount * fraction);
    }

}
