/*
 * Declares an audio recorder that is set up with a sample rate (16000 Hz by default), started and
 * stopped, and reports audio buffers, activity changes and exceptions through events.
 */
using System;

namespace PelteMex
{
    public interface IAudioStreamRecorder
    {
        event EventHandler<byte[]> OnAudioBuffer;
        event EventHandler<bool> OnActiveChanged;
        event EventHandler<Exception> OnException;

        bool IsRecording { get; }


        int BufferSize { get; }

        bool InitializeRecorder(int sampleRateInHz = 16000);

        void DumpRecorder();

        bool StartRecording();

        void StopRecording();


    }
}
