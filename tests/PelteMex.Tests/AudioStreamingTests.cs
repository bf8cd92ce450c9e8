// The phone's microphone streamed from the Microphone page to the stand-in workstation as µ-law
// RTP over TCP, and the rules it rests on (the framing protocol and the µ-law encoding of AudioTools).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AudioTools;
using NAudio.Codecs;
using NAudio.Wave;
using PelteMex.Classes;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace PelteMex.Tests
{
    public class AudioStreamingTests : MicrophonePageTest
    {
        // The microphone hears a 3 s WAV of seeded noise under a moving envelope: any shift, gap or
        // reordering of the samples shows.
        short[] UseMicrophoneFile()
        {
            // Seed 7 gives the same samples on every run: 48000 samples, which is 3 s at 16 kHz.
            // Each is ±12000 scaled by an envelope between 0.3 and 1.0.
            var random = new Random(7);
            var source = Enumerable.Range(0, 3 * 16000).Select(i => (short)(random.Next(-12000, 12000) * (0.3 + 0.7 * Math.Abs(Math.Sin(i / 800.0))))).ToArray();
            var path = Path.Combine(DataFolder, "micro.wav");
            // Written as 16 kHz, 16-bit mono, the format the µ-law checks below decode against.
            using (var writer = new WaveFileWriter(path, new WaveFormat(16000, 16, 1)))
                writer.WriteSamples(source, 0, source.Length);
            // The environment variable names the file that WavMicrophone plays as microphone
            // input.
            Environment.SetEnvironmentVariable(WavMicrophone.FileVariable, path);
            return source;
        }

        // Level bar 8 (the tallest) is 15 + the peak in %, 16 once the recorder reports the stop.
        static double LevelBar(Page page) => Get<Xamarin.Forms.Shapes.Rectangle>(page, "vmb8").HeightRequest;

        /// <summary>
        /// The recorder registered with DependencyService, which the page uses.
        /// </summary>
        static IAudioStreamRecorder Microphone => DependencyService.Get<IAudioStreamRecorder>();

        [Fact]
        public void Record_SendsTheMicrophoneFromItsStart_AsTheDictationOfTheLengthShown()
        {
            var source = UseMicrophoneFile();
            var poste = Poste("POSTE-1");
            var page = StartConnected(StartVocalDirect(poste), poste);

            Click(page, "RecordButton");
            // Bar 8 is 15 + the peak in %, so a height above 20 means a peak above 5 %.
            WaitUntil(() => State(page) == "Enregistrement" && LevelBar(page) > 20, "recording, level bars up");
            WaitUntil(() => poste.State.DictationAudioLength >= 1000, "1 s streamed");
            Click(page, "RecordButton");
            // The length shown is the workstation's once all the audio is in, not the one of the first "Pause".
            WaitUntil(() => State(page) == "Pause" && LevelBar(page) == 16 && Get<Slider>(page, "AudioSlider").Maximum == poste.State.DictationAudioLength, "recording stopped, level bars down, the length shown");
            // Slider maximum and duration text are read together, on the main thread.
            var shown = OnMain(() => (Get<Slider>(page, "AudioSlider").Maximum, Get<Label>(page, "AudioDurationLabel").Text));

            // Sending the dictation makes the workstation write it to a file and the page return
            // to "En attente".
            Click(page, "NewSendButton");
            WaitUntil(() => poste.LastDictationPath != null && State(page) == "En attente", "dictation sent");
            byte[] dictation;
            using (var wav = new WaveFileReader(poste.LastDictationPath))
            {
                // µ-law at 16 kHz mono: one byte per sample, so 16 bytes per millisecond.
                Assert.Equal((WaveFormatEncoding.MuLaw, 16000, 1), (wav.WaveFormat.Encoding, wav.WaveFormat.SampleRate, wav.WaveFormat.Channels));
                dictation = new byte[wav.Length];
                Assert.Equal(dictation.Length, wav.Read(dictation, 0, dictation.Length));
            }
            // The length shown is bytes / 16. For example, 24000 bytes gives a maximum of 1500 and
            // the text "00:01".
            Assert.Equal(shown.Maximum, dictation.Length / 16);
            Assert.Equal(TimeSpan.FromMilliseconds(dictation.Length / 16).ToString(@"mm\:ss"), shown.Text);
            // At least the 1 s waited for, and at most the whole file. The check below requires
            // sample i of the dictation to match sample i of the file within (|s|+132)/16, e.g. 70
            // for s = 1000, so the stream must begin at the file's first sample.
            Assert.InRange(dictation.Length, 16000, source.Length);
            // Sounds the same: each decoded sample is the file's sample of the same rank, within one µ-law step.
            for (int i = 0; i < dictation.Length; i++)
                Assert.True(Math.Abs(MuLawDecoder.MuLawToLinearSample(dictation[i]) - source[i]) <= (Math.Abs(source[i]) + 132) / 16, "sample " + i);
        }

        [Fact]
        public void PushToTalk_StreamsWhileRecordIsHeld()
        {
            UseMicrophoneFile();
            var poste = Poste("POSTE-1", pushToTalk: true);
            var page = StartConnected(StartVocalDirect(poste), poste);

            Press(page, "RecordButton");
            // While record is held, the page records, the level bar rises and audio arrives.
            WaitUntil(() => State(page) == "Enregistrement" && LevelBar(page) > 20 && poste.State.DictationAudioLength >= 300, "streaming while held");
            var held = poste.State.DictationAudioLength;
            // Another 300 must arrive with record still held, so streaming goes on and is not a
            // single burst.
            WaitUntil(() => poste.State.DictationAudioLength >= held + 300, "still streaming while held");
            Release(page, "RecordButton");
            WaitUntil(() => State(page) == "Pause" && !Microphone.IsRecording && LevelBar(page) == 16, "stopped on release, level bars down");
            // Releasing stops the microphone but leaves the dictation open.
            Assert.True(poste.State.IsInDictation);
        }

        // The Microphone page's recorder listens to the peaks alone while nothing streams.
        [Fact]
        public void Recorder_ListenedForPeaksAlone_GivesThePeaks()
        {
            UseMicrophoneFile();
            Start();
            var peaks = new List<int>();
            // Created on the main thread and never connected, so StartRecording only reports
            // peaks.
            var recorder = OnMain(() => new VSAudioStreamRecorder());
            // The list is locked because the handler adds to it while WaitUntil reads it.
            recorder.OnAudioPeakChanged += (sender, peak) => { lock (peaks) peaks.Add(peak); };
            recorder.StartRecording();
            WaitUntil(() => { lock (peaks) return peaks.Any(peak => peak > 20); }, "the microphone's peaks");
            recorder.StopRecording();
        }

        [Fact]
        public void JitterBufferedRecording_ReachesTheWorkstation()
        {
            UseMicrophoneFile();
            var poste = Poste("POSTE-1");
            var server = StartVocalDirect(poste);
            Start();
            // The audio client goes straight to the server's audio port, without the Microphone
            // page.
            var client = OnMain(() => new VSAudioTCPClient());
            client.PrepareTCPConfig("127.0.0.1", server.AudioPort, 2, 16, 1, true);
            Assert.True(client.ConnectClient());
            client.StartRecording();
            WaitUntil(() => poste.State.DictationAudioLength >= 300, "audio through the jitter buffer");
            client.DisconnectClient();
        }

        [Fact]
        public void Protocol_RebuildsMessagesSplitAcrossOrJoinedInChunks()
        {
            // Includes a 700-byte message and an empty one, so both long bodies and zero-length
            // frames must survive.
            var messages = new[] { new byte[] { 1, 2, 3 }, Enumerable.Range(0, 700).Select(i => (byte)i).ToArray(), new byte[0], new byte[] { 9 } };
            // The four framed messages are joined into one byte stream.
            var stream = messages.SelectMany(new Protocol(ProtocolTypes.LH, Encoding.UTF8).ToBytes).ToArray();
            // Chunks of 1 and 3 bytes cut through headers and bodies; 500 and the whole stream put
            // several messages in one chunk.
            foreach (var chunk in new[] { 1, 3, 500, stream.Length })
            {
                // A new Protocol for each chunk size, so no buffered bytes carry over from the
                // previous run.
                var protocol = new Protocol(ProtocolTypes.LH, Encoding.UTF8);
                var received = new List<byte[]>();
                protocol.DataComplete += (sender, data) => received.Add(data);
                for (int offset = 0; offset < stream.Length; offset += chunk)
                    protocol.Receive_LH(null, stream.Skip(offset).Take(chunk).ToArray());
                Assert.Equal(messages, received);
            }
        }

        [Fact]
        public void LinearToMulaw_GivesTheG711Values()
        {
            short[] samples = { 0, 32767, -32768, 100, -100, 1000, -1000, 8000 };
            // Two bytes per sample in the machine's byte order, as the 16-bit, one-channel
            // arguments read them.
            var pcm = samples.SelectMany(BitConverter.GetBytes).ToArray();
            // The expected bytes line up with the samples; each negative sample differs from its
            // positive counterpart only in the top bit (0xF2/0x72, 0xCE/0x4E).
            Assert.Equal(new byte[] { 0xFF, 0x80, 0x00, 0xF2, 0x72, 0xCE, 0x4E, 0xA0 }, Utils.LinearToMulaw(pcm, 16, 1));
        }
    }
}
