/*
 * Captures 16-bit mono PCM from the microphone and passes raw byte buffers to OnAudioBuffer.
 * InitializeRecorder must run first to create the AudioRecord. StartRecording then starts it along
 * with a background reader thread, which loops until StopRecording raises endRecording or a read
 * fails. DumpRecorder stops and releases the recorder. The two flags are shared between the
 * caller's thread and the reader thread.
 */
#region using

using System;
using System.Threading;
using Android.Media;

#endregion

namespace PelteMex.Droid.Services
{
	public class AndroidAudioStreamRecorder : IAudioStreamRecorder
	{
		private readonly AudioSource audioSource = AudioSource.Mic;
		private int sampleRateInHz = 16000;
		private readonly ChannelIn channel = ChannelIn.Mono;
		private readonly Encoding format = Encoding.Pcm16bit;

		private AudioRecord audioRecorder;
		private int bufferSize = 8000;

		private bool isRecording = false;
		private bool endRecording = false;

		public event EventHandler<byte[]> OnAudioBuffer;
		public event EventHandler<bool> OnActiveChanged;
		public event EventHandler<Exception> OnException;

		public bool IsRecording { get => isRecording; }
		public int BufferSize { get => bufferSize; }

		public bool InitializeRecorder(int sampleRateInHz = 16000)
		{
			this.sampleRateInHz = sampleRateInHz;
			// The platform minimum for this rate, channel and format replaces the 8000 default and
			// is also the size of each read.
			bufferSize = AudioRecord.GetMinBufferSize(sampleRateInHz, channel, format);
			Console.WriteLine($"InitializeRecorder({sampleRateInHz}) : Audio BufferSize : {bufferSize}");

			audioRecorder = new AudioRecord(audioSource, sampleRateInHz, channel, format, BufferSize);

			return true;
		}

		public void DumpRecorder()
		{
			if (audioRecorder != null)
			{
				if (audioRecorder.RecordingState == RecordState.Recording)
					audioRecorder.Stop();

				audioRecorder.Dispose();
				audioRecorder = null;
			}
		}

		public bool StartRecording()
		{
			Console.WriteLine("DROID : CALL : StartRecording()");

			endRecording = false;

			// Without an initialized recorder nothing starts, and the current flag is returned.
			if (audioRecorder != null)
			{
				audioRecorder.StartRecording();
				new Thread(new ThreadStart(() => ReadAudioStream())).Start();
				isRecording = true;
			}

			return isRecording;
		}

		public void StopRecording()
		{
			Console.WriteLine("DROID : CALL : StopRecording()");
			endRecording = true;
			// Stopping the recorder ends the blocking reads, and this gives the reader thread time
			// to see the flag and return before the caller goes on.
			audioRecorder?.Stop();
			Thread.Sleep(200);
		}

		private void ReadAudioStream()
		{
			while (true)
			{
				if (endRecording)
				{
					Console.WriteLine("DROID : INFO : Arrêt de la lecture des buffers");
					// The reader clears the flags on its way out, so IsRecording turns false only
					// once the thread has ended.
					endRecording = false;
					isRecording = false;
					return;
				}

				try
				{
					// One array is reused by every read in the inner loop, so handlers receive the
					// same array and the next read overwrites it.
					byte[] buffer = new byte[BufferSize];
					while (audioRecorder.Read(buffer, 0, BufferSize) > 0)
						OnAudioBuffer(this, buffer);
				}
				catch (Exception e)
				{
					OnException?.Invoke(this, e);
				}
				// A failed read (an error code, or no recorder any more) ends the reader as a stop does.
				endRecording = true;
			}
		}
	}
}
