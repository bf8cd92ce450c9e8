// Stand-in for the RTP packet of the audio streaming library AudioTools: the 12-byte RTP header
// (RFC 3550, no CSRC list written) followed by the payload.
using System;

namespace AudioTools
{
    public class RTPPacket
    {
        public const int MinHeaderLength = 12;

        public int Version { get; set; }
        public bool Padding { get; set; }
        public bool Extension { get; set; }
        public int CSRCCount { get; set; }
        public bool Marker { get; set; }
        public int PayloadType { get; set; }
        public ushort SequenceNumber { get; set; }
        public uint Timestamp { get; set; }
        public uint SourceId { get; set; }
        public int HeaderLength { get; set; } = MinHeaderLength;
        public byte[] Data { get; set; }

        public RTPPacket()
        {
        }

        /// <summary>
        /// Only the CSRC list is skipped: with the X bit set, the header extension that RFC 3550
        /// puts after it stays at the start of Data; with the P bit set, the padding stays at its
        /// end.
        /// </summary>
        public RTPPacket(byte[] bytes)
        {
            Version = bytes[0] >> 6;
            Padding = (bytes[0] & 0x20) != 0;
            Extension = (bytes[0] & 0x10) != 0;
            CSRCCount = bytes[0] & 0x0F;
            Marker = (bytes[1] & 0x80) != 0;
            PayloadType = bytes[1] & 0x7F;
            SequenceNumber = (ushort)(bytes[2] << 8 | bytes[3]);
            Timestamp = (uint)(bytes[4] << 24 | bytes[5] << 16 | bytes[6] << 8 | bytes[7]);
            SourceId = (uint)(bytes[8] << 24 | bytes[9] << 16 | bytes[10] << 8 | bytes[11]);
            HeaderLength = MinHeaderLength + 4 * CSRCCount;
            Data = new byte[bytes.Length - HeaderLength];
            Array.Copy(bytes, HeaderLength, Data, 0, Data.Length);
        }

        public byte[] ToBytes()
        {
            byte[] bytes = new byte[HeaderLength + Data.Length];
            bytes[0] = (byte)(Version << 6 | (Padding ? 0x20 : 0) | (Extension ? 0x10 : 0) | (CSRCCount & 0x0F));
            bytes[1] = (byte)((Marker ? 0x80 : 0) | (PayloadType & 0x7F));
            bytes[2] = (byte)(SequenceNumber >> 8);
            bytes[3] = (byte)SequenceNumber;
            bytes[4] = (byte)(Timestamp >> 24);
            bytes[5] = (byte)(Timestamp >> 16);
            bytes[6] = (byte)(Timestamp >> 8);
            bytes[7] = (byte)Timestamp;
            bytes[8] = (byte)(SourceId >> 24);
            bytes[9] = (byte)(SourceId >> 16);
            bytes[10] = (byte)(SourceId >> 8);
            bytes[11] = (byte)SourceId;
            Array.Copy(Data, 0, bytes, HeaderLength, Data.Length);
            return bytes;
        }
    }
}
