/*
 * Keeps a TCP session open with a server that answers with VocalDirectPcInitObjList objects. Start
 * connects with a timeout and launches a listener thread. While no bytes are waiting, that thread
 * wakes once a second and writes a PelteMexInitObj with BinaryFormatter: the object given to Start
 * until the first reply arrives, and an object built from nulls after that. Each reply is
 * deserialized through AllowedTypesBinder, replaces LastVPIList and raises ListChanged. Read or
 * write errors, apart from a few listed HResult codes, raise ConnectionLost and call Stop, which
 * closes the socket and clears the session state.
 */
using System;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using BridaLor;

namespace PelteMex.Classes
{
    public class VSDatingClient
    {
        private readonly string _adress;
        private readonly int _port;

        private TcpClient _tcpClient;
        private Thread _listenThread;

        /// <summary>
        /// The listener thread replaces this object on each reply; it never modifies the current
        /// one in place.
        /// </summary>
        public VocalDirectPcInitObjList LastVPIList = new VocalDirectPcInitObjList();
        /// <summary>
        /// Set true only after a successful connect, and set false by Stop or by a failed Start.
        /// The listener loop runs while it stays true.
        /// </summary>
        public bool IsRunning;

        private PelteMexInitObj pelteMexInitObjToSend;
        private readonly BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new AllowedTypesBinder() };
        /// <summary>
        /// False until the first reply has been read. It decides whether the next write carries the
        /// init object or the empty one.
        /// </summary>
        private bool isConnected = false;
        public string Adress => _adress;
        public int Port => _port;


        public delegate void ListChangedEventHandler();
        public delegate void ConnectionLostEventHandler();

        public event ListChangedEventHandler ListChanged;
        public event ConnectionLostEventHandler ConnectionLost;
        /// <summary>
        /// A value in seconds, used both for the connect wait and, multiplied by 1000, as the send
        /// timeout in milliseconds. For example, 5 gives a 5000 ms send timeout.
        /// </summary>
        public int _timeout = 5;

        /// <summary>
        /// With start false, no connection is made, and Start must be called later with an init
        /// object.
        /// </summary>
        public VSDatingClient(string adress, int port, bool start, PelteMexInitObj initObj)
        {
            this._adress = adress;
            this._port = port;

            if (start)
            {
                Start(initObj);
            }
        }
        public VSDatingClient(string adress, int port, bool start, int timeout, PelteMexInitObj initObj)
        {
            this._adress = adress;
            this._port = port;
            _timeout = timeout;

            if (start)
            {
                Start(initObj);
            }
        }
        /// <summary>
        /// Clears IsRunning first, so the listener loop exits at its next check.
        /// </summary>
        public void Stop()
        {
            Console.WriteLine("VSDatingClient : Stop() - Fermeture de la connexion");
            IsRunning = false;
            try
            {

                // If no client exists, this call throws, the catch swallows the exception, and the
                // remaining fields keep their values.
                _tcpClient.Close();
                // Called from the listener thread itself (after a read or write error), Stop lets the
                // loop end on IsRunning instead of aborting the thread it runs on.
                if (_listenThread != Thread.CurrentThread)
                    _listenThread.Abort();
                _listenThread = null;
                _tcpClient = null;
                this.pelteMexInitObjToSend = null;
            }
            catch
            {
                // DO NOTHING
            }
        }

        /// <summary>
        /// Resets isConnected so the first write of a new session sends InitObj again. A connect
        /// that fails, or does not finish within _timeout seconds, closes the client and is
        /// rethrown wrapped, with the original exception as the inner exception.
        /// </summary>
        public void Start(PelteMexInitObj InitObj)
        {
            lock (this)
            {
                try
                {
                    this.isConnected = false;
                    _tcpClient = new TcpClient { SendTimeout = _timeout * 1000 };

                    var result = _tcpClient.BeginConnect(_adress, _port, null, null);
                    if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(_timeout)))
                    {
                        throw new Exception("Une erreur à eu lieu à la connexion au serveur de proxy!" + Environment.NewLine +
                                            "Le Timeout a expiré." + Environment.NewLine +
                                            "Veuillez SVP contacter votre administrateur système.");
                    }

                    _tcpClient.EndConnect(result);

                    IsRunning = true;
                    this.pelteMexInitObjToSend = InitObj;

                    _listenThread = new Thread(new ThreadStart(ListenForMessage));
                    _listenThread.Start();
                }
                catch (Exception exception)
                {
                    IsRunning = false;
                    _tcpClient?.Close();
                    throw new Exception("Une erreur à eu lieu à la connexion au serveur de proxy!" + Environment.NewLine +
                                        "Le serveur n'est pas disponible ou a refusé la connexion." + Environment.NewLine +
                                        "Veuillez SVP contacter votre administrateur système.", exception);
                }
            }
        }
        /// <summary>
        /// Each pass waits for incoming bytes, writing once per second while none have arrived, and
        /// then reads exactly one serialized list.
        /// </summary>
        private void ListenForMessage()
        {
            while (IsRunning)
            {
                try
                {
                    if (!If_TCPClient_Connected())
                    {
                        break;
                    }
                    var writeFailed = false;
                    // Available counts bytes already received without blocking. The one-second
                    // sleep limits the writes to one per second while nothing has arrived.
                    while (_tcpClient.Available == 0)
                    {
                        Thread.Sleep(1000);
                        if (!If_Try_To_WriteDatas())
                        {
                            writeFailed = true;
                            break;
                        }
                    }
                    // A failed write or a fatal read ends the loop. Stop has already run, except
                    // after a write error carrying the one listed code, in which case the thread
                    // simply ends.
                    if (writeFailed || !If_Client_Bytes_ToRead())
                    {
                        break;
                    }

                }
                catch (Exception unexpectedException)
                {
                    Console.WriteLine("VSDatingClient : Exception levée - Fermeture de la boucle inattendue : HR :" + unexpectedException.HResult + " - Message : " + unexpectedException.Message);
                    ConnectionLost?.Invoke();
                    Stop();
                    break;
                }
            }
        }

        private bool If_TCPClient_Connected()
        {
            if (_tcpClient == null)
            {
                ConnectionLost?.Invoke();
                Stop();
                return false;
            }
            return true;
        }

        private bool If_Try_To_WriteDatas()
        { 
            try
            {
                // Locks on the init object while Serialize writes the whole object graph to the
                // network stream.
                lock (pelteMexInitObjToSend)
                {
                    if (!isConnected)
                    {
                        binaryFormatter.Serialize(_tcpClient.GetStream(), pelteMexInitObjToSend);
                    }
                    else
                    {
                        // After the first reply, an object built from three nulls is sent in place
                        // of the init object.
                        binaryFormatter.Serialize(_tcpClient.GetStream(), new PelteMexInitObj(null, null, null));
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                // For this code nothing is logged and neither ConnectionLost nor Stop runs, but
                // returning false still ends the listener loop.
                if (exception.HResult != -2146233040)
                {
                    Console.WriteLine("VSDatingClient : Exception levée lors de l'écriture : HR :" + exception.HResult + " - Message : " + exception.Message);
                    ConnectionLost?.Invoke();
                    Stop();
                }
                return false;
            }
        }
        private bool If_Client_Bytes_ToRead()
        {
            try
            {
                // Reads one whole serialized object from the stream. The cast throws if the stream
                // carried another type, and the catch below then handles the error by its HResult.
                var datingClientVPIListObj = (VocalDirectPcInitObjList)binaryFormatter.Deserialize(_tcpClient.GetStream());

                if (datingClientVPIListObj != null)
                {
                    if (!isConnected)
                    {
                        isConnected = true;
                    }
                    if (datingClientVPIListObj.PCList != null)
                    {
                        lock (LastVPIList)
                        {
                            // This is a reference comparison, so every newly deserialized object
                            // replaces the list, and ListChanged fires for every reply that has a
                            // non-null PCList.
                            if (datingClientVPIListObj != LastVPIList)
                            {
                                LastVPIList = datingClientVPIListObj;
                            }
                        }

                        ListChanged?.Invoke();
                    }
                }
            }
            catch (Exception exception)
            {

                Console.WriteLine("VSDatingClient : Exception levée lors de la lecture : HR :" + exception.HResult + " - Message : " + exception.Message);

                int hr = exception.HResult;
                // These three codes, like any code not listed below, raise ConnectionLost, stop
                // the client and return false.
                if (hr == -2146233076)
                {
                    ConnectionLost?.Invoke();
                    Stop();
                    return false;
                }
                if (hr == -2146232800)
                {
                    ConnectionLost?.Invoke();
                    Stop();
                    return false;
                }
                else if (hr == -2146233079)
                {
                    ConnectionLost?.Invoke();
                    Stop();
                    return false;
                }
                else if (hr == -2147467262 || hr == -2146233040)
                {
                }
                else
                {
                    ConnectionLost?.Invoke();
                    Stop();
                    return false;
                }
            }
            // Reached after a successful read or after one of the two tolerated codes, so the
            // listener keeps looping.
            return true;
        }
    }

}
