// Stand-in for the framing protocol of the audio streaming library AudioTools: each message is a
// 4-byte length header (little-endian) followed by the data.
using System;
using System.Collections.Generic;
using System.Text;

namespace AudioTools
{
    public enum ProtocolTypes
    {
        LH
    }

    public class Protocol
    {
        public delegate void DelegateDataComplete(object sender, byte[] data);
        public event DelegateDataComplete DataComplete;

        private readonly List<byte> m_Buffer = new List<byte>();

        public Protocol(ProtocolTypes type, Encoding encoding)
        {
        }

        public byte[] ToBytes(byte[] data)
        {
            byte[] bytes = new byte[4 + data.Length];
            Array.Copy(BitConverter.GetBytes(data.Length), bytes, 4);
            Array.Copy(data, 0, bytes, 4, data.Length);
            return bytes;
        }

        public void Receive_LH(TCPClient client, byte[] bytes)
        {
            m_Buffer.AddRange(bytes);
            while (m_Buffer.Count >= 4)
            {
                int length = BitConverter.ToInt32(m_Buffer.GetRange(0, 4).ToArray(), 0);
                if (m_Buffer.Count < 4 + length)
                    break;
                byte[] data = m_Buffer.GetRange(4, length).ToArray();
                m_Buffer.RemoveRange(0, 4 + length);
                DataComplete?.Invoke(this, data);
            }
        }
    }
}
