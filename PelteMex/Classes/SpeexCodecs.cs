/*
 * Three SpeexCodec subclasses that fix the band mode, the sample rate in hertz (8000, 16000 or
 * 32000) and the display name, so none of them takes constructor arguments.
 */
using NAudio.Wave;
using NSpeex;

namespace PelteMex.Classes
{
    class NarrowBandSpeexCodec : SpeexCodec
    {
        public NarrowBandSpeexCodec()
            : base(BandMode.Narrow,8000, "Speex Narrow Band")
        {
        }
    }

    class WideBandSpeexCodec : SpeexCodec
    {
        public WideBandSpeexCodec()
            : base(BandMode.Wide ,16000, "Speex Wide Band (16kHz)")
        {
        }
    }

    class UltraWideBandSpeexCodec : SpeexCodec
    {
        public UltraWideBandSpeexCodec()
            : base(BandMode.UltraWide, 32000, "Speex Ultra Wide Band (32kHz)")
        {
        }
    }
}
