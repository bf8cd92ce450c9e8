// Stand-in for the phone's microphone (the platform's IAudioStreamRecorder): it hears the 16-bit mono
// PCM WAV file that PELTEMEX_MICROPHONE_WAV names, in real time, then silence; with no file, silence.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NAudio.Wave;
using PelteMex;

namespace Phone
{
    public class WavMicrophone : IAudioStreamRecorder
    {
        public const string FileVariable = "PELTEMEX_MICROPHONE_WAV";

        int sampleRateInHz = 16000;
        int bufferSize = 640;
        byte[] samples = new byte[0];
        int position;
        volatile Thread reader;

        public event EventHandler<byte[]> OnAudioBuffer;
        public event EventHandler<bool> OnActiveChanged;
        public event EventHandler<Exception> OnException;

        public bool IsRecording { get; private set; }

        public int BufferSize => bufferSize;

        // Loads the file (from its start) and sizes the buffers to 20 ms at this rate, a multiple of 16 bytes.
        public bool InitializeRecorder(int sampleRateInHz = 16000)
        {
            this.sampleRateInHz = sampleRateInHz;
            bufferSize = sampleRateInHz / 50 * 2 / 16 * 16;
            samples = new byte[0];
            position = 0;
            var path = Environment.GetEnvironmentVariable(FileVariable);
            if (!string.IsNullOrEmpty(path))
            {
                using (var wav = new WaveFileReader(path))
                {
                    if (wav.WaveFormat.Encoding != WaveFormatEncoding.Pcm || wav.WaveFormat.BitsPerSample != 16 || wav.WaveFormat.Channels != 1)
                        throw new InvalidDataException("Microphone : " + path + " n'est pas un WAV PCM 16 bits mono");
                    if (wav.WaveFormat.SampleRate != sampleRateInHz)
                        Console.WriteLine($"Microphone : {path} est à {wav.WaveFormat.SampleRate} Hz, lu à {sampleRateInHz} Hz");
                    var stream = new MemoryStream();
                    wav.CopyTo(stream);
                    samples = stream.ToArray();
                }
            }
            Console.WriteLine($"InitializeRecorder({sampleRateInHz}) : Audio BufferSize : {bufferSize} ; fichier : {(string.IsNullOrEmpty(path) ? "aucun (silence)" : path)}");
            return true;
        }

        public void DumpRecorder()
        {
            StopRecording();
            samples = new byte[0];
            position = 0;
        }

        // Each recording goes on in the file where the previous one stopped.
        public bool StartRecording()
        {
            Console.WriteLine("PHONE : CALL : StartRecording()");
            if (IsRecording)
                return false;
            IsRecording = true;
            reader = new Thread(ReadAudioStream) { IsBackground = true, Name = "microphone" };
            reader.Start();
            OnActiveChanged?.Invoke(this, true);
            return true;
        }

        public void StopRecording()
        {
            Console.WriteLine("PHONE : CALL : StopRecording()");
            if (!IsRecording)
                return;
            // As on the phone, the reader ends on its own: waiting for it here would block a caller
            // holding a lock that the reader's listener waits for.
            reader = null;
            IsRecording = false;
            OnActiveChanged?.Invoke(this, false);
        }

        // One buffer per interval, paced on a clock so the stream keeps the file's real duration. Each is
        // handed on from the main thread, where the app stops the recording: none comes after a stop there,
        // not even one whose listener waited for the lock that the stopping caller held.
        void ReadAudioStream()
        {
            var interval = TimeSpan.FromSeconds(bufferSize / 2.0 / sampleRateInHz);
            var clock = Stopwatch.StartNew();
            var next = interval;
            var thread = Thread.CurrentThread;
            while (reader == thread)
            {
                var wait = next - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                next += interval;
                MainLoop.Post(() => HandOnBuffer(thread));
            }
        }

        void HandOnBuffer(Thread from)
        {
            if (reader != from)
                return;
            var buffer = new byte[bufferSize];
            var count = Math.Max(0, Math.Min(bufferSize, samples.Length - position));
            Array.Copy(samples, position, buffer, 0, count);
            position += count;
            try
            {
                OnAudioBuffer?.Invoke(this, buffer);
            }
            catch (Exception e)
            {
                OnException?.Invoke(this, e);
            }
        }
    }
}
