/*
 * Captures microphone audio on iOS as mono 16-bit signed PCM and passes it to listeners as byte
 * arrays. InitializeRecorder sets up the audio session, builds an input queue for the given sample
 * rate and allocates three buffers. It must run before StartRecording, which enqueues those
 * buffers and starts the queue. Each filled buffer arrives in QueueInputCompleted, is copied out
 * for OnAudioBuffer and then re-enqueued, so the three buffers cycle while recording runs.
 */
using System;
using AudioToolbox;
using CoreFoundation;
using System.Runtime.InteropServices;
using AVFoundation;
using static CoreFoundation.DispatchTime;

namespace PelteMex.iOS.Services
{
    public class IOSAudioStreamRecorder : IAudioStreamRecorder
    {
        private InputAudioQueue audioQueue;
        private readonly IntPtr[] buffers = new IntPtr[3];
        private int sampleRateInHz = 16000;
        private readonly int channel = 1;
        private readonly int bitsPerSample = 16;
        private readonly AudioFormatType format = AudioFormatType.LinearPCM;
        /// <summary>
        /// Bytes per queue buffer: at 16-bit mono this is 800 samples, which is 50 ms at the
        /// default 16000 Hz.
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

        public bool InitializeRecorder(int sampleRateInHz = 16000)
        {
            this.sampleRateInHz = sampleRateInHz;
            Console.WriteLine($"InitializeRecorder({sampleRateInHz}) : Audio BufferSize : {bufferSize}");
            // iOS records only in a session whose category allows input.
            AVAudioSession.SharedInstance().SetCategory(AVAudioSessionCategory.PlayAndRecord);
            AVAudioSession.SharedInstance().SetActive(true);

            // Calling InitializeRecorder again releases the previous queue before replacing it.
            audioQueue?.Dispose();
            // With one channel of 16 bits, each frame and each packet is 1 * 16 / 8 = 2 bytes.
            audioQueue = new InputAudioQueue(new AudioStreamBasicDescription
            {
                SampleRate = sampleRateInHz,
                Format = format,
                FormatFlags = AudioFormatFlags.LinearPCMIsSignedInteger | AudioFormatFlags.LinearPCMIsPacked,
                FramesPerPacket = 1,
                ChannelsPerFrame = channel,
                BitsPerChannel = bitsPerSample,
                BytesPerFrame = channel * bitsPerSample / 8,
                BytesPerPacket = channel * bitsPerSample / 8
            });
            audioQueue.InputCompleted += QueueInputCompleted;
            for (int i = 0; i < buffers.Length; i++)
                audioQueue.AllocateBuffer(BufferSize, out buffers[i]);

            return true;
        }

        public void DumpRecorder()
        {
        }

        public bool StartRecording()
        {
            Console.WriteLine("IOS : CALL : StartRecording()");

            // A stop hands every buffer back, so each start queues them again.
            foreach (var buffer in buffers)
                audioQueue.EnqueueBuffer(buffer, BufferSize, null);
            // The flag is true only when the queue reports Ok, and the method returns the same
            // value.
            isRecording = audioQueue.Start() == AudioQueueStatus.Ok;

            return isRecording;
        }

        public void StopRecording()
        {
            if (!isRecording) return;

            // Stop(true) stops at once without draining queued buffers, then Flush and Reset clear
            // the queue's state.
            audioQueue.Stop(true);
            audioQueue.Flush();
            audioQueue.Reset();
            isRecording = false;
        }

        private void QueueInputCompleted(object sender, InputCompletedEventArgs e)
        {
            if (OnAudioBuffer != null)
            {
                // The data is copied because the native buffer is refilled after re-enqueueing;
                // the length is the bytes actually filled, which can be under 1600.
                var audioBytes = new byte[e.Buffer.AudioDataByteSize];
                Marshal.Copy(e.Buffer.AudioData, audioBytes, 0, audioBytes.Length);
                // An exception must not leave this native callback; listeners hear of it as on Android.
                try
                {
                    OnAudioBuffer(this, audioBytes);
                }
                catch (Exception exception)
                {
                    OnException?.Invoke(this, exception);
                }
            }
            // The buffer goes back to the queue to be filled again while recording goes on.
            audioQueue.EnqueueBuffer(e.IntPtrBuffer, BufferSize, e.PacketDescriptions);
        }
    }
}
