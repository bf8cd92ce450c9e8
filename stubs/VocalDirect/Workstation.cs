// Stand-in for a dictation workstation (VocalDirect): its command server (PelteMexActionsObjParent
// objects with BinaryFormatter) and its audio receiver (µ-law RTP packets framed by AudioTools).
// A sent dictation is written as a µ-law 16 kHz mono WAV file in the dictations folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using AudioTools;
using BridaLor;
using NAudio.Wave;
using static BridaLor.PelteMexActionsObj;

namespace VocalDirect
{
    public class Workstation
    {
        private const int BytesPerMs = 16;
        private const int WindSpeed = 5;

        private readonly object m_Lock = new object();
        private readonly PelteMexActionsObj m_State = new PelteMexActionsObj();
        private readonly List<byte>[] m_Audio = { new List<byte>(), new List<byte>() };
        private readonly long[] m_Position = new long[2];
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private double m_LastTick;
        private double m_PauseAskedTime;
        private int m_Dictations;
        private TcpListener m_CommandListener;
        private TcpListener m_AudioListener;
        private TcpClient m_Phone;
        private TcpClient m_AudioClient;

        public string Name { get; }
        public string Login { get; }
        public string Address { get; }
        public string DictationsFolder { get; }
        public int CommandPort { get; set; }
        public int AudioPort { get; set; }
        public string LastDictationPath { get; private set; }

        public Workstation(string name, string login, string address = "127.0.0.1", string version = "8.5.0.0", bool pushToTalk = false, string dictationsFolder = "dictations",
            bool workFlowDictation = false, RecognitionTypes recognitionType = RecognitionTypes.Online)
        {
            Name = name;
            Login = login;
            Address = address;
            DictationsFolder = dictationsFolder;
            m_State.CurrentVocalDirectState = VocalDirectStates.ActiveIdle;
            m_State.User = login;
            m_State.VersionVocalDirect = version;
            m_State.SessionName = name;
            m_State.IsPushtoTalk = pushToTalk;
            m_State.IsWorkFlowDictation = workFlowDictation;
            m_State.RecognitionType = recognitionType;
        }

        public PelteMexActionsObj State
        {
            get
            {
                lock (m_Lock)
                {
                    Tick();
                    return PelteMexActionsObj.LoadSerializedBytes(PelteMexActionsObj.SerializeToBytes(m_State));
                }
            }
        }

        public void Start()
        {
            m_CommandListener = Listen(CommandPort);
            CommandPort = ((IPEndPoint)m_CommandListener.LocalEndpoint).Port;
            m_AudioListener = Listen(AudioPort);
            AudioPort = ((IPEndPoint)m_AudioListener.LocalEndpoint).Port;
            new Thread(() => Accept(m_CommandListener, ServeCommands)) { IsBackground = true }.Start();
            new Thread(() => Accept(m_AudioListener, ServeAudio)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_CommandListener?.Stop();
            m_AudioListener?.Stop();
            lock (m_Lock)
            {
                m_Phone?.Close();
                m_AudioClient?.Close();
                m_Phone = null;
                m_AudioClient = null;
            }
        }

        private TcpListener Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(Address), port);
            listener.Start();
            return listener;
        }

        private void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ServeCommands(TcpClient client)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            NetworkStream stream = client.GetStream();
            lock (m_Lock)
            {
                if (m_Phone != null)
                {
                    Console.WriteLine(Name + " : connexion refusée, un téléphone est déjà connecté");
                    PelteMexActionsObj refused = PelteMexActionsObj.LoadSerializedBytes(PelteMexActionsObj.SerializeToBytes(m_State));
                    refused.CurrentVocalDirectState = VocalDirectStates.AlreadyConnected;
                    try { formatter.Serialize(stream, new PelteMexActionsObjParent(refused)); } catch (Exception) { }
                    client.Close();
                    return;
                }
                m_Phone = client;
            }
            Console.WriteLine(Name + " : téléphone connecté");
            try
            {
                while (true)
                {
                    lock (m_Lock)
                    {
                        Tick();
                        formatter.Serialize(stream, new PelteMexActionsObjParent(m_State));
                    }
                    PelteMexActionsObjParent received = (PelteMexActionsObjParent)formatter.Deserialize(stream);
                    if (received.ChildAction != null)
                    {
                        lock (m_Lock)
                        {
                            Tick();
                            Apply(received.ChildAction);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (m_Lock)
            {
                if (m_Phone == client)
                    m_Phone = null;
            }
            client.Close();
            Console.WriteLine(Name + " : téléphone déconnecté");
        }

        private void ServeAudio(TcpClient client)
        {
            lock (m_Lock)
            {
                m_AudioClient?.Close();
                m_AudioClient = client;
            }
            Console.WriteLine(Name + " : flux audio connecté");
            Protocol protocol = new Protocol(ProtocolTypes.LH, Encoding.UTF8);
            protocol.DataComplete += (sender, data) => Receive(new RTPPacket(data).Data);
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] config = protocol.ToBytes(Encoding.UTF8.GetBytes("SAMPLESPERSECOND:16000"));
                stream.Write(config, 0, config.Length);
                byte[] buffer = new byte[4096];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] bytes = new byte[count];
                    Array.Copy(buffer, bytes, count);
                    protocol.Receive_LH(null, bytes);
                }
            }
            catch (Exception)
            {
            }
            lock (m_Lock)
            {
                if (m_AudioClient == client)
                    m_AudioClient = null;
            }
            client.Close();
            Console.WriteLine(Name + " : flux audio fermé");
        }

        private void Receive(byte[] mulaw)
        {
            lock (m_Lock)
            {
                Tick();
                int mode = (int)m_State.CurrentVocalDirectDictationMode;
                int position = (int)m_Position[mode];
                if (m_State.CurrentVocalDirectRecMode == VocalDirectRecModes.Overwrite)
                    m_Audio[mode].RemoveRange(position, Math.Min(mulaw.Length, m_Audio[mode].Count - position));
                m_Audio[mode].InsertRange(position, mulaw);
                m_Position[mode] += mulaw.Length;
                if (m_State.CurrentVocalDirectState == VocalDirectStates.RecordingAsked)
                    m_State.CurrentVocalDirectState = VocalDirectStates.Recording;
                Tick();
            }
        }

        // Applies the buttons of one object from the phone: Up acts unless said.
        private void Apply(PelteMexActionsObj action)
        {
            VocalDirectStates state = m_State.CurrentVocalDirectState;
            bool recording = state == VocalDirectStates.RecordingAsked || state == VocalDirectStates.Recording || state == VocalDirectStates.PauseAsked;
            int mode = (int)m_State.CurrentVocalDirectDictationMode;

            if (action.New == VocalDirectButtonStates.Up)
            {
                if (!m_State.IsInDictation)
                    Open();
                else
                {
                    Write();
                    Close();
                }
            }
            if (action.Record == VocalDirectButtonStates.Up && (recording || m_State.IsPushtoTalk))
            {
                m_State.CurrentVocalDirectState = VocalDirectStates.PauseAsked;
                m_PauseAskedTime = m_LastTick;
            }
            else if (action.Record == (m_State.IsPushtoTalk ? VocalDirectButtonStates.Down : VocalDirectButtonStates.Up) && !recording)
            {
                Open();
                m_State.CurrentVocalDirectState = VocalDirectStates.RecordingAsked;
            }
            if (action.PlayPause == VocalDirectButtonStates.Up && !recording)
                m_State.CurrentVocalDirectState = state == VocalDirectStates.Playing ? Idle() : VocalDirectStates.Playing;
            if (action.FastRewind == VocalDirectButtonStates.Down && !recording)
                m_State.CurrentVocalDirectState = VocalDirectStates.FastRewinding;
            if (action.FastForward == VocalDirectButtonStates.Down && !recording)
                m_State.CurrentVocalDirectState = VocalDirectStates.FastForwarding;
            if ((action.FastRewind == VocalDirectButtonStates.Up || action.FastForward == VocalDirectButtonStates.Up)
                && (m_State.CurrentVocalDirectState == VocalDirectStates.FastRewinding || m_State.CurrentVocalDirectState == VocalDirectStates.FastForwarding))
                m_State.CurrentVocalDirectState = Idle();
            if (action.InsertOverWrite == VocalDirectButtonStates.Up)
                m_State.CurrentVocalDirectRecMode = m_State.CurrentVocalDirectRecMode == VocalDirectRecModes.Insertion ? VocalDirectRecModes.Overwrite : VocalDirectRecModes.Insertion;
            if (action.InstructionDictation == VocalDirectButtonStates.Up)
                m_State.CurrentVocalDirectDictationMode = m_State.CurrentVocalDirectDictationMode == VocalDirectDictationModes.Dictation ? VocalDirectDictationModes.Instruction : VocalDirectDictationModes.Dictation;
            if (action.Delete == VocalDirectButtonStates.Up)
            {
                m_Audio[mode].Clear();
                m_Position[mode] = 0;
            }
            if (action.Cancel == VocalDirectButtonStates.Up)
                Close();
            if (action.AudioPositionChanged == VocalDirectButtonStates.Up)
            {
                long position = mode == 0 ? action.DictationAudioPosition : action.InstructionAudioPosition;
                m_Position[mode] = Math.Max(0, Math.Min(position * BytesPerMs, m_Audio[mode].Count));
            }
            Tick();
            if (m_State.CurrentVocalDirectState != state)
                Console.WriteLine(Name + " : état " + m_State.CurrentVocalDirectState);
        }

        // Moves the position while playing or winding, ends a pause request once the phone has closed
        // its audio stream (or after 1 s, closing it), and copies positions and lengths (ms) into the state.
        private void Tick()
        {
            double now = m_Clock.Elapsed.TotalMilliseconds;
            long step = (long)((now - m_LastTick) * BytesPerMs);
            m_LastTick = now;
            int mode = (int)m_State.CurrentVocalDirectDictationMode;
            long length = m_Audio[mode].Count;
            switch (m_State.CurrentVocalDirectState)
            {
                case VocalDirectStates.Playing:
                    m_Position[mode] = Math.Min(m_Position[mode] + step, length);
                    if (m_Position[mode] == length)
                        m_State.CurrentVocalDirectState = Idle();
                    break;
                case VocalDirectStates.FastForwarding:
                    m_Position[mode] = Math.Min(m_Position[mode] + step * WindSpeed, length);
                    break;
                case VocalDirectStates.FastRewinding:
                    m_Position[mode] = Math.Max(m_Position[mode] - step * WindSpeed, 0);
                    break;
                case VocalDirectStates.PauseAsked:
                    if (m_AudioClient == null || now - m_PauseAskedTime > 1000)
                    {
                        m_AudioClient?.Close();
                        m_State.CurrentVocalDirectState = Idle();
                    }
                    break;
            }
            m_State.DictationAudioPosition = m_Position[0] / BytesPerMs;
            m_State.DictationAudioLength = m_Audio[0].Count / BytesPerMs;
            m_State.InstructionAudioPosition = m_Position[1] / BytesPerMs;
            m_State.InstructionAudioLength = m_Audio[1].Count / BytesPerMs;
        }

        private VocalDirectStates Idle()
        {
            return m_State.IsInDictation ? VocalDirectStates.RecordingPause : VocalDirectStates.ActiveIdle;
        }

        private void Open()
        {
            if (m_State.IsInDictation)
                return;
            m_State.IsInDictation = true;
            m_State.CurrentVocalDirectState = VocalDirectStates.RecordingPause;
            if (m_State.IsWorkFlowDictation)
                m_State.DictationTitle = "Dictée " + ++m_Dictations;
            Console.WriteLine(Name + " : nouvelle dictée");
        }

        private void Close()
        {
            m_State.IsInDictation = false;
            m_State.CurrentVocalDirectState = VocalDirectStates.ActiveIdle;
            m_State.CurrentVocalDirectDictationMode = VocalDirectDictationModes.Dictation;
            for (int mode = 0; mode < 2; mode++)
            {
                m_Audio[mode].Clear();
                m_Position[mode] = 0;
            }
            m_AudioClient?.Close();
        }

        private void Write()
        {
            Directory.CreateDirectory(DictationsFolder);
            string path = Path.Combine(DictationsFolder, Name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".wav");
            WriteWav(path, m_Audio[0]);
            if (m_Audio[1].Count > 0)
                WriteWav(Path.ChangeExtension(path, ".instruction.wav"), m_Audio[1]);
            LastDictationPath = Path.GetFullPath(path);
            Console.WriteLine(Name + " : dictée envoyée, écrite dans " + LastDictationPath);
        }

        private static void WriteWav(string path, List<byte> audio)
        {
            using (WaveFileWriter writer = new WaveFileWriter(path, WaveFormat.CreateMuLawFormat(16000, 1)))
                writer.Write(audio.ToArray(), 0, audio.Count);
        }
    }
}
