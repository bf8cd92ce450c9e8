using System;
using AudioToolbox;
using CoreFoundation;
using Plugin.AudioRecorder;
using PelteMex.iOS.Helpers;
using static CoreFoundation.DispatchTime;

namespace PelteMex.iOS.Services
{
    public class IOSAudioStreamRecorder : IAudioStreamRecorder
    {
        private InputAudioQueue audioQueue;
        private int sampleRateInHz = 16000;
        private readonly int channel = 1;
        private readonly int bitsPerSample = 16;
        private readonly AudioFormatType format = AudioFormatType.LinearPCM;
        /// <summary>
        /// At 16000 Hz, mono, 16-bit, audio is 32000 bytes per second, so 1600 bytes is 800
        /// samples, or 50 ms per chunk.
        /// </summary>
        private readonly int bufferSize = 1600;
        private bool isRecording = false;


        public bool IsRecording => isRecording;

        public int BufferSize => bufferSize;
        public bool Active => isRecording;

        public event EventHandler<byte[]> OnAudioBuffer;
        public event EventHandler<bool> OnActiveChanged;
        public event EventHandler<Exception> OnException;

        public IOSAudioStreamRecorder()
        {
        }

        public void DumpRecorder()
        {
        }

        public void StopRecording()
        {
            // Returning early makes repeated stops harmless.
            if (!isRecording) return;

            // Stops at once rather than draining, then flushes and resets the queue before the
            // flag is cleared.
            audioQueue.Stop(true);
            audioQueue.FlushBuffers();
            audioQueue.Reset();
            isRecording = false;
        }

        private void QueueInputCompleted(object sender, InputCompletedEventArgs e)
        {
            // Listeners receive the buffer's raw PCM bytes; with no subscriber the chunk is
            // dropped.
            if (OnAudioBuffer != null)
            {
                OnAudioBuffer(this, e.Buffer.AudioBytes);
            }
        }
    }
}
