/*
 * Streams microphone audio to a TCP server as RTP packets carrying mu-law data, with each packet
 * wrapped by an AudioTools Protocol of type LH. PrepareTCPConfig stores the connection settings,
 * ConnectClient opens a TCPClient, and StartRecording starts the VSAudioStreamRecorder on a
 * separate thread. Each buffer the recorder reports is either converted and sent at once, or split
 * into fixed-size intervals that pass through a JitterBuffer, whose DataAvailable callback does
 * the sending. Incoming protocol messages are read only as configuration and only while the
 * recorder is not running; they can change the sample rate used to size those intervals.
 * Disconnection always stops recording first, whether it is requested, caused by a client error,
 * or reported by the client.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using AudioTools;

namespace PelteMex.Classes
{
    public class VSAudioTCPClient
    {
        private TCPClient m_Client;
        private TcpConfiguration m_Config;
        private Protocol m_ProtocolClient;
        private Encoding m_Encoding;
        private long m_TimeStamp;

        // RTP Header
        private readonly bool m_Padding = false;
        private readonly bool m_Extension = false;
        private readonly int m_CSRCCount = 0;
        private readonly bool m_Marker = false;
        private readonly int m_PayloadType = 0;
        private readonly uint m_SourceId = 0;
        /// <summary>
        /// Starts at 4596, is written as the 16-bit RTP sequence number, and is incremented once
        /// per packet built.
        /// </summary>
        private long m_SequenceNumber = 4596;
        /// <summary>
        /// Multiplies the per-interval byte count on the jitter-buffer path. Here it only feeds the
        /// size check in StartRecordingFromSounddevice_Client.
        /// </summary>
        private readonly uint m_RecorderFactor = 4;
        private readonly int m_Version = 2;

        /// <summary>
        /// False only while ConnectClient builds and connects a new TCPClient. It is set back to
        /// true on success, in ConnectClient's catch, and by DisconnectClient.
        /// </summary>
        private bool isReadyForConnection = true;

        /// <summary>
        /// Set by the recording thread once the sound device has started. StartRecording polls this
        /// flag to decide when to return.
        /// </summary>
        private bool isRecording = false;

        public bool IsReadyForConnection
        {
            get => isReadyForConnection;
            set
            {
                isReadyForConnection = value;
            }
        }

        private readonly VSAudioStreamRecorder vsAudioRecorder;
        private JitterBuffer m_JitterBufferClientRecording;
        private const int RecordingJitterBufferCount = 2;
        private const int RecordingJitterMillisecondInterval = 20;
        
        
        public VSAudioStreamRecorder VSAudioRecorder => vsAudioRecorder;

        /// <summary>
        /// A disconnect event removes the handlers but keeps m_Client, so after it this property
        /// depends only on the TCPClient's own Connected flag.
        /// </summary>
        public bool IsClientConnected => m_Client != null && m_Client.Connected;
        public bool IsRecording => isRecording;
        public bool IsRecorderFromSounddeviceStarted_Client => vsAudioRecorder != null && vsAudioRecorder.IsRecording;

        

        /// <summary>
        /// Holds the value PrepareTCPConfig takes from its isPassthrough argument. True routes
        /// audio through the jitter buffer; false sends each buffer directly.
        /// </summary>
        public bool UseJitterBufferClientRecording => m_Config.UseJitterBufferClientRecording;

        /// <summary>
        /// The order matters. The protocol object must exist before InitProtocolClient hooks its
        /// DataComplete event, and m_Config must exist before anything reads it.
        /// </summary>
        public VSAudioTCPClient()
        {
            vsAudioRecorder = new VSAudioStreamRecorder();

            InitializeTCPClientProperties();
            InitProtocolClient();
            InitJitterBufferClientRecording();
        }

        /// <summary>
        /// Only stores values under the lock; they take effect when ConnectClient runs or the next
        /// recording starts. SamplesPerSecondClient is not set here and can only come from a server
        /// configuration message. Returns false only if an assignment throws.
        /// </summary>
        public bool PrepareTCPConfig(string ip, int port, uint jitterBufferCountClient = 2, 
            int bitsPerSampleClient = 16, int channelsClient = 1, bool isPassthrough = false)
        {
            try
            {
                lock (this)
                {
                    m_Config.IpAddressClient = ip;
                    m_Config.PortClient = port;
                    m_Config.JitterBufferCountClient = jitterBufferCountClient;
                    m_Config.BitsPerSampleClient = bitsPerSampleClient;
                    m_Config.ChannelsClient = channelsClient;
                    m_Config.UseJitterBufferClientRecording = isPassthrough;
                }
                return true;
            }
            catch
            {
                Console.WriteLine("ERR : Impossible de préparer la configuration TCP");
            }
            return false;
        }
        public bool ConnectClient()
        {
            try
            {
                // Returns false and changes nothing when a client is already connected, when the
                // address is empty, or when the port is not positive. A null address throws
                // instead, and the catch turns that into false.
                if (!IsClientConnected && m_Config.IpAddressClient.Length > 0 && m_Config.PortClient > 0)
                {
                    lock (this)
                    {
                        isReadyForConnection = false;

                        // Handlers are attached before Connect, so any event Connect raises
                        // already reaches them.
                        m_Client = new TCPClient(m_Config.IpAddressClient, m_Config.PortClient);
                        m_Client.ClientConnected += OnClientConnected;
                        m_Client.ClientDisconnected += OnClientDisconnected;
                        m_Client.ExceptionAppeared += OnClientExceptionAppeared;
                        m_Client.DataReceived += OnClientDataReceived;
                        m_Client.Connect();

                        isReadyForConnection = true;
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                // A failed connect leaves no client, so IsClientConnected reads false and a new
                // attempt can be made.
                m_Client = null;
                isReadyForConnection = true;
                Console.WriteLine(exception.Message);
            }
            return false;
        }
        public bool DisconnectClient()
        {
            try
            {
                lock (this)
                {
                    // Recording stops before the socket closes, so no further sound buffer is sent
                    // through a client that is being shut down.
                    StopRecordingFromSounddevice_Client();

                    if (m_Client != null)
                    {
                        m_Client.Disconnect();
                        m_Client.ClientConnected -= OnClientConnected;
                        m_Client.ClientDisconnected -= OnClientDisconnected;
                        m_Client.ExceptionAppeared -= OnClientExceptionAppeared;
                        m_Client.DataReceived -= OnClientDataReceived;
                        m_Client = null;
                    }

                    isReadyForConnection = true;
                }
                return true;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
            return false;
        }

        /// <summary>
        /// Starts the device on a new thread and, by default, sleeps in 1 ms steps until
        /// isRecording is set or timeoutInMs has passed. With the 3000 ms default, a start that
        /// fails or is ignored returns after about 3 s without any error, so callers must check
        /// IsRecording themselves.
        /// </summary>
        public void StartRecording(bool waitForIsRecording = true, int timeoutInMs = 3000)
        {
            DateTime timestamp = DateTime.Now;

            new Thread(() => StartRecordingFromSounddevice_Client()).Start();

            if (waitForIsRecording)
            {
                while (!isRecording && (DateTime.Now - timestamp) < TimeSpan.FromMilliseconds(timeoutInMs))
                {
                    Thread.Sleep(1);
                }
            }

        }
        public void StopRecording()
        {
            StopRecordingFromSounddevice_Client();
        }

        private void InitializeTCPClientProperties()
        {
            m_Config = new TcpConfiguration();
            m_ProtocolClient = new Protocol(ProtocolTypes.LH, Encoding.Default);
            m_Encoding = Encoding.UTF8;

        }
        private void InitProtocolClient()
        {
            if (m_ProtocolClient != null)
            {
                m_ProtocolClient.DataComplete += OnProtocolClient_DataComplete;
            }
        }

        /// <summary>
        /// Configuration is applied only while the sound recorder is not running, so the sample
        /// rate used to size intervals cannot change during a recording.
        /// </summary>
        private void OnProtocolClient_DataComplete(object sender, byte[] data)
        {
            try
            {
                if (VSAudioRecorder == null || !VSAudioRecorder.IsRecording)
                {
                    OnClientConfigReceived(data);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("ERR : OnProtocolClient_DataComplete : " + exception.Message);
            }
        }
        /// <summary>
        /// Expects UTF-8 text of the form SAMPLESPERSECOND:number, with the key compared in upper
        /// case. For example, samplespersecond:8000 sets the rate to 8000. Other keys are ignored.
        /// A missing or non-numeric value throws, and the exception is only logged.
        /// </summary>
        private void OnClientConfigReceived(byte[] data)
        {
            try
            {
                string content = m_Encoding.GetString(data);
                if (content.Length > 0)
                {
                    string[] parameters = content.Split(':');
                    if (parameters[0].ToUpper() == "SAMPLESPERSECOND")
                    {
                        int samplesPerSecond = Convert.ToInt32(parameters[1]);
                        m_Config.SamplesPerSecondClient = samplesPerSecond;
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }
        private void OnClientConnected(TCPClient client, string info)
        {
            Console.WriteLine(string.Format("Client for audio recorder connected {0}", ""));
        }
        /// <summary>
        /// Unlike DisconnectClient, this leaves m_Client and isReadyForConnection as they are. Once
        /// the handlers are removed, no later events from that client are handled here.
        /// </summary>
        private void OnClientDisconnected(TCPClient client, string info)
        {
            if (m_Client != null)
            {
                StopRecordingFromSounddevice_Client();

                m_Client.ClientConnected -= OnClientConnected;
                m_Client.ClientDisconnected -= OnClientDisconnected;
                m_Client.ExceptionAppeared -= OnClientExceptionAppeared;
                m_Client.DataReceived -= OnClientDataReceived;

                Console.WriteLine(string.Format("Client for audio recorder disconnected {0}", ""));

            }
        }
        /// <summary>
        /// Any client error ends both the recording and the connection through DisconnectClient.
        /// </summary>
        private void OnClientExceptionAppeared(TCPClient client, Exception ex)
        {
            DisconnectClient();
            Console.WriteLine("ERR : OnClientExceptionAppeared() : " + ex.Message);
        }

        /// <summary>
        /// Raw bytes go to the protocol parser; complete messages come back through
        /// OnProtocolClient_DataComplete, which is hooked in InitProtocolClient.
        /// </summary>
        private void OnClientDataReceived(TCPClient client, byte[] bytes)
        {
            try
            {
                m_ProtocolClient?.Receive_LH(client, bytes);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Converts linear PCM to mu-law with Utils before packing. Every header field is fixed
        /// except the sequence number and timestamp, which advance with each packet built here.
        /// </summary>
        private RTPPacket ToRTPPacket(byte[] linearData, int bitsPerSample, int channels)
        {
            byte[] muLawData = Utils.LinearToMulaw(linearData, bitsPerSample, channels);
            RTPPacket rtp = new RTPPacket()
            {
                Data = muLawData,
                CSRCCount = m_CSRCCount,
                Extension = m_Extension,
                HeaderLength = RTPPacket.MinHeaderLength,
                Marker = m_Marker,
                Padding = m_Padding,
                PayloadType = m_PayloadType,
                Version = m_Version,
                SourceId = m_SourceId
            };

            try
            {
                rtp.SequenceNumber = Convert.ToUInt16(m_SequenceNumber);
                m_SequenceNumber++;
            }
            catch (Exception)
            {
                // Past 65535 this packet keeps the sequence number 0, so the count goes on from 1.
                m_SequenceNumber = 1;
            }

            try
            {
                // The timestamp advances by the mu-law payload length in bytes. For example, a
                // 160-byte payload moves it from 0 to 160. If the value no longer fits in a uint,
                // this packet keeps its default timestamp and the next packet starts again from 0.
                rtp.Timestamp = Convert.ToUInt32(m_TimeStamp);
                m_TimeStamp += muLawData.Length;
            }
            catch (Exception)
            {
                m_TimeStamp = 0;
            }
            return rtp;
        }
        private byte[] ToRTPData(byte[] data, int bitsPerSample, int channels)
        {
            RTPPacket rtpPacket = ToRTPPacket(data, bitsPerSample, channels);
            return rtpPacket.ToBytes();
        }

        /// <summary>
        /// Runs on the thread started by StartRecording. The computed size only decides whether
        /// recording starts at all: a non-positive per-interval byte count, for example from a zero
        /// sample rate, leaves recording off and isRecording false.
        /// </summary>
        private void StartRecordingFromSounddevice_Client()
        {

            try
            {
                if (!IsRecorderFromSounddeviceStarted_Client)
                {
                    int bufferSize = 0;
                    if (UseJitterBufferClientRecording)
                    {
                        bufferSize = Utils.GetBytesPerInterval((uint)m_Config.SamplesPerSecondClient, m_Config.BitsPerSampleClient, m_Config.ChannelsClient) * (int)m_RecorderFactor;
                    }
                    else
                    {
                        bufferSize = Utils.GetBytesPerInterval((uint)m_Config.SamplesPerSecondClient, m_Config.BitsPerSampleClient, m_Config.ChannelsClient);
                    }
                    if (bufferSize > 0)
                    {
                        // Subscribed before the recorder starts so the first buffer is handled.
                        // StopRecordingFromSounddevice_Client removes the subscription again, so a
                        // stop followed by a start leaves only one handler attached.
                        vsAudioRecorder.OnWAVBufferReady += OnDataReceivedFromSoundcard_Client;
                        vsAudioRecorder.StartRecording();

                        if (UseJitterBufferClientRecording)
                        {
                            m_JitterBufferClientRecording.Start();
                        }
                        
                        isRecording = true;
                    }
                    else
                    {
                        Console.WriteLine("StartRecordingFromSounddevice_Client : BufferSize <= 0 - Ignoré");
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("ERR : StartRecordingFromSounddevice_Client() : " + exception.Message);
            }
        }
        private void StopRecordingFromSounddevice_Client()
        {
            try
            {
                if (IsRecorderFromSounddeviceStarted_Client)
                {
                    vsAudioRecorder.StopRecording();
                    vsAudioRecorder.OnWAVBufferReady -= OnDataReceivedFromSoundcard_Client;

                    if (UseJitterBufferClientRecording)
                    {
                        m_JitterBufferClientRecording.Stop();
                    }
                }
                // Cleared even when the device was not running, so a stop that does not throw
                // always leaves IsRecording false.
                isRecording = false;

            }
            catch (Exception exception)
            {
                Console.WriteLine("ERR : StopRecordingFromSounddevice_Client() : " + exception.Message);
            }
        }

        /// <summary>
        /// Drops audio while no client is connected or while ClientNoSpeakAll is set. Holding the
        /// lock keeps sequence numbers and timestamps in the same order as the buffers being queued
        /// or sent.
        /// </summary>
        public void OnDataReceivedFromSoundcard_Client(object sender, byte[] data)
        {
            try
            {
                lock (this)
                {
                    if (IsClientConnected && !m_Config.ClientNoSpeakAll)
                    {
                        if (UseJitterBufferClientRecording)
                        {
                            int bufferSize = Utils.GetBytesPerInterval((uint)m_Config.SamplesPerSecondClient, m_Config.BitsPerSampleClient, m_Config.ChannelsClient);
                            // Splits the buffer into whole intervals and drops the remainder. For
                            // example, with a 640-byte interval, a 1600-byte buffer gives two
                            // packets and its last 320 bytes are not sent.
                            int packets = data.Length / bufferSize;
                            int offset = 0;
                            for (int index = 0; index < packets; index++)
                            {
                                byte[] buffer = new byte[bufferSize];
                                Array.Copy(data, offset, buffer, 0, bufferSize);
                                offset += bufferSize;
                                RTPPacket rtp = ToRTPPacket(buffer, m_Config.BitsPerSampleClient, m_Config.ChannelsClient);
                                m_JitterBufferClientRecording.AddData(rtp);
                            }
                        }
                        else
                        {
                            // On the direct path the whole buffer becomes one RTP packet, which
                            // the protocol wraps and the client sends at once.
                            byte[] sendData = ToRTPData(data, m_Config.BitsPerSampleClient, m_Config.ChannelsClient);
                            m_Client.Send(m_ProtocolClient.ToBytes(sendData));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("ERR : OnDataReceivedFromSoundcard_Client() : " + exception.Message);
            }
        }
        /// <summary>
        /// Unhooks the old jitter buffer before replacing it, so calling this again does not leave
        /// a second send path attached.
        /// </summary>
        private void InitJitterBufferClientRecording()
        {
            if (m_JitterBufferClientRecording != null)
                m_JitterBufferClientRecording.DataAvailable -= OnJitterBufferClientDataAvailableRecording;

            m_JitterBufferClientRecording = new JitterBuffer(null, RecordingJitterBufferCount, RecordingJitterMillisecondInterval);
            m_JitterBufferClientRecording.DataAvailable += OnJitterBufferClientDataAvailableRecording;
        }
        private void OnJitterBufferClientDataAvailableRecording(object sender, RTPPacket rtp)
        {
            try
            {
                // Skips null or empty packets and any packet that arrives after the client has
                // gone or dropped its connection.
                if (rtp != null && m_Client != null && rtp.Data != null && rtp.Data.Length > 0 && IsClientConnected)
                {
                    byte[] data = rtp.ToBytes();
                    m_Client.Send(m_ProtocolClient.ToBytes(data));
                }

            }
            catch (Exception exception)
            {
                StackFrame stackFrame = new StackFrame(true);
                Console.WriteLine("ERR : OnJitterBufferClientDataAvailableRecording() : " + string.Format("Exception: {0} StackTrace: {1}. FileName: {2} Method: {3} Line: {4}", exception.Message, exception.StackTrace, stackFrame.GetFileName(), stackFrame.GetMethod(), stackFrame.GetFileLineNumber()));
            }
        }

    }
}
