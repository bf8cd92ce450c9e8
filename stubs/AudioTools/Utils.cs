// Stand-in for the helpers of the audio streaming library AudioTools: G.711 µ-law encoding of
// 16-bit little-endian PCM and the size of one 20 ms interval.
namespace AudioTools
{
    public static class Utils
    {
        private const int Bias = 0x84;
        private const int Clip = 32635;

        public static byte[] LinearToMulaw(byte[] data, int bitsPerSample, int channels)
        {
            byte[] mulaw = new byte[data.Length / 2];
            for (int index = 0; index < mulaw.Length; index++)
            {
                int sample = (short)(data[2 * index] | data[2 * index + 1] << 8);
                int sign = sample < 0 ? 0x80 : 0;
                if (sample < 0)
                    sample = -sample;
                if (sample > Clip)
                    sample = Clip;
                sample += Bias;
                int exponent = 7;
                for (int mask = 0x4000; (sample & mask) == 0 && exponent > 0; mask >>= 1)
                    exponent--;
                int mantissa = (sample >> (exponent + 3)) & 0x0F;
                mulaw[index] = (byte)~(sign | exponent << 4 | mantissa);
            }
            return mulaw;
        }

        public static int GetBytesPerInterval(uint samplesPerSecond, int bitsPerSample, int channels)
        {
            return (int)(samplesPerSecond * 20 / 1000) * bitsPerSample / 8 * channels;
        }
    }
}
