/*
 * A plain holder of client audio settings, with defaults of 16000 Hz, 16-bit and mono, and a
 * jitter buffer count of 4. The address starts empty and the port at zero.
 */
namespace PelteMex.Classes
{
    public class TcpConfiguration
    {
        public string IpAddressClient = "";
        public int PortClient = 0;
        public string SoundInputDeviceNameClient = "";
        public int SamplesPerSecondClient = 16000;
        public int BitsPerSampleClient = 16;
        public int ChannelsClient = 1;
        public uint JitterBufferCountClient = 4;
        public bool UseJitterBufferClientRecording = false;
        public string FileName = "";
        public bool LoopFile = false;
        public bool ClientNoSpeakAll = false;
    }
}
