// Stand-in for the TCP client of the audio streaming library AudioTools (not to be had), written
// from the calls in VSAudioTCPClient: a connection, a reader thread and the events it raises.
using System;
using System.Net.Sockets;
using System.Threading;

namespace AudioTools
{
    public class TCPClient
    {
        public delegate void DelegateConnection(TCPClient client, string info);
        public delegate void DelegateException(TCPClient client, Exception ex);
        public delegate void DelegateDataReceived(TCPClient client, byte[] bytes);

        public event DelegateConnection ClientConnected;
        public event DelegateConnection ClientDisconnected;
        public event DelegateException ExceptionAppeared;
        public event DelegateDataReceived DataReceived;

        private readonly string m_Address;
        private readonly int m_Port;
        private TcpClient m_Client;
        private NetworkStream m_Stream;
        private volatile bool m_Closing;

        public TCPClient(string address, int port)
        {
            m_Address = address;
            m_Port = port;
        }

        public bool Connected => m_Client != null && m_Client.Connected;

        public void Connect()
        {
            m_Closing = false;
            m_Client = new TcpClient();
            m_Client.Connect(m_Address, m_Port);
            m_Stream = m_Client.GetStream();
            new Thread(ReadLoop) { IsBackground = true }.Start();
            ClientConnected?.Invoke(this, m_Address + ":" + m_Port);
        }

        public void Disconnect()
        {
            m_Closing = true;
            m_Client?.Close();
        }

        public void Send(byte[] data)
        {
            lock (this)
            {
                m_Stream.Write(data, 0, data.Length);
            }
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = m_Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] bytes = new byte[count];
                    Array.Copy(buffer, bytes, count);
                    DataReceived?.Invoke(this, bytes);
                }
                m_Client.Close();
                if (!m_Closing)
                    ClientDisconnected?.Invoke(this, "Connexion fermée par le serveur");
            }
            catch (Exception ex)
            {
                if (!m_Closing)
                    ExceptionAppeared?.Invoke(this, ex);
            }
        }
    }
}
