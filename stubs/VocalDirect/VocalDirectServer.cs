// Stand-in for the site's dating proxy of the dictation workstations (VocalDirect): it lists the
// workstations of a login, and starts and stops the given workstations on shared ports.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using BridaLor;

namespace VocalDirect
{
    public class VocalDirectServer
    {
        private readonly List<TcpClient> m_Connections = new List<TcpClient>();
        private TcpListener m_Listener;

        public List<Workstation> Workstations { get; }
        public int ProxyPort { get; private set; }
        public int CommandPort { get; private set; }
        public int AudioPort { get; private set; }

        public VocalDirectServer(int proxyPort, int commandPort, int audioPort, params Workstation[] workstations)
        {
            ProxyPort = proxyPort;
            CommandPort = commandPort;
            AudioPort = audioPort;
            Workstations = new List<Workstation>(workstations);
        }

        public void Start()
        {
            m_Listener = new TcpListener(IPAddress.Loopback, ProxyPort);
            m_Listener.Start();
            ProxyPort = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start(m_Listener);
            foreach (Workstation workstation in Workstations)
            {
                workstation.CommandPort = CommandPort;
                workstation.AudioPort = AudioPort;
                workstation.Start();
                CommandPort = workstation.CommandPort;
                AudioPort = workstation.AudioPort;
            }
        }

        public void Stop()
        {
            m_Listener?.Stop();
            lock (m_Connections)
            {
                m_Connections.ForEach(connection => connection.Close());
                m_Connections.Clear();
            }
            foreach (Workstation workstation in Workstations)
                workstation.Stop();
        }

        private void Accept(object listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = ((TcpListener)listener).AcceptTcpClient();
                    lock (m_Connections)
                        m_Connections.Add(client);
                    new Thread(Serve) { IsBackground = true }.Start(client);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(object connection)
        {
            TcpClient client = (TcpClient)connection;
            BinaryFormatter formatter = new BinaryFormatter();
            string login = null;
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    PelteMexInitObj initObj = (PelteMexInitObj)formatter.Deserialize(stream);
                    VocalDirectPcInitObjList list = new VocalDirectPcInitObjList();
                    if (!string.IsNullOrEmpty(initObj.AuthorLogon))
                        login = initObj.AuthorLogon;
                    foreach (Workstation workstation in Workstations)
                    {
                        if (string.Equals(workstation.Login, login, StringComparison.OrdinalIgnoreCase))
                            list.Add(new VocalDirectPcInitObj(workstation.Name, workstation.Address, workstation.Login) { ProxyServerCPUId = Environment.MachineName });
                    }
                    if (!string.IsNullOrEmpty(initObj.AuthorLogon))
                        Console.WriteLine("Proxy : " + list.PCList.Count + " poste(s) de travail pour l'utilisateur " + login);
                    formatter.Serialize(stream, list);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Proxy : connexion fermée" + (login != null ? " (" + login + ")" : ""));
            }
            lock (m_Connections)
                m_Connections.Remove(client);
            client.Close();
        }
    }
}
