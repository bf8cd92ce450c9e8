/*
 * Keeps a TCP connection to an action server and exchanges PelteMexActionsObjParent wrappers
 * serialized with BinaryFormatter. Start connects with a timeout and launches a thread running
 * ListenForMessage. That thread reads server messages and, once the server's first message is
 * accepted, writes one wrapper on each idle poll; the wrapper carries an action queued by
 * SendAction, or null. Each incoming message is checked for the already-connected state, the login
 * and the minimum version before StateChanged fires. A failure raises ConnectionRefused or
 * ConnectionLost and then calls Stop. All events fire on the listener thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using BridaLor;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PelteMex.Classes
{
    public class VSAudioCommand
    {
        /// <summary>
        /// These are the reasons passed to ConnectionRefused; the code here raises only
        /// AlreadyConnected, WrongLogin and IncompatibleVersion.
        /// </summary>
        public enum ConnectionRefusedState
        {
            Unknow,
            WrongLogin,
            IncompatibleVersion,
            AlreadyConnected,
            TimeOut
        }

        private readonly string _adress;
        private readonly int _port;
        /// <summary>
        /// Seconds. Used as the connect wait and, multiplied by 1000, as the socket send timeout in
        /// milliseconds, so the default 5 gives 5000 ms.
        /// </summary>
        public int _timeout = 5;

        /// <summary>
        /// Every serialize and deserialize on the wire goes through this one formatter, whose
        /// binder decides which types it may bind.
        /// </summary>
        readonly BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new AllowedTypesBinder() };

        private TcpClient _tcpClient;
        private Thread _listenThread;

        /// <summary>
        /// The loop condition of ListenForMessage; Start sets it true before the thread starts and
        /// Stop sets it false.
        /// </summary>
        public bool IsRunning;

        public delegate void StateChangedEventHandler(PelteMexActionsObj pelteMexActionsObj);
        public event StateChangedEventHandler StateChanged;

        public delegate void ConnectionLostEventHandler(string reason = "");
        public event ConnectionLostEventHandler ConnectionLost;

        public delegate void ConnectionRefusedEventHandler(ConnectionRefusedState connectionRefusedState);
        public event ConnectionRefusedEventHandler ConnectionRefused;

        private readonly System.Version minSupportedVersion = new Version(8, 5, 0, 0);

        /// <summary>
        /// Stays false until the first incoming message with a ChildAction passes the
        /// already-connected test. It gates all writes, so nothing is sent before the server has
        /// spoken.
        /// </summary>
        private bool canCommunicate;

        /// <summary>
        /// Holds at most two pending actions. It is shared between SendAction callers and the
        /// listener thread and is only touched under lock(queue).
        /// </summary>
        private readonly Queue<PelteMexActionsObj> queue = new Queue<PelteMexActionsObj>();

        /// <summary>
        /// With start set to true the constructor connects at once, so connection failures throw
        /// from the constructor.
        /// </summary>
        public VSAudioCommand(string adress, int port, bool start)
        {
            _adress = adress;
            _port = port;

            if (start)
                Start();
        }

        public VSAudioCommand(string adress, int port, bool start, int timeout)
        {
            _adress = adress;
            _port = port;
            _timeout = timeout;

            if (start)
                Start();
        }

        /// <summary>
        /// Clears IsRunning first so the listener loop exits. On a second call _tcpClient is
        /// already null, and the resulting exception is swallowed by the empty catch.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;

            try
            {
                _tcpClient.Close();
                // Called from the listener thread itself (after a read or write error), Stop lets the
                // loop end on IsRunning instead of aborting the thread it runs on.
                if (_listenThread != Thread.CurrentThread)
                    _listenThread.Abort();
                _listenThread = null;
                _tcpClient = null;
            }
            catch { }
        }

        /// <summary>
        /// Resets canCommunicate, so each new connection repeats the first-message checks. On
        /// timeout or refusal the socket is closed, IsRunning stays false, and the caller gets an
        /// exception that wraps the cause.
        /// </summary>
        public void Start()
        {
            canCommunicate = false;
            lock (this)
            {
                try
                {
                    _tcpClient = new TcpClient
                    {
                        SendTimeout = _timeout * 1000
                    };
                    var asyncResult = _tcpClient.BeginConnect(_adress, _port, null, null);
                    // WaitOne bounds the asynchronous connect to _timeout seconds; EndConnect then
                    // rethrows any connect error into the catch below.
                    if (!asyncResult.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(_timeout)))
                    {
                        throw new Exception("Une erreur à eu lieu à la connexion au serveur d'actions!" + Environment.NewLine + "Le Timeout a expiré." + Environment.NewLine + "Veuillez SVP contacter votre administrateur système.");
                    }
                    _tcpClient.EndConnect(asyncResult);

                    // IsRunning must be true before the thread starts, otherwise ListenForMessage
                    // would exit at once.
                    IsRunning = true;
                    _listenThread = new Thread(new ThreadStart(ListenForMessage));
                    _listenThread.Start();
                }
                catch (Exception exception)
                {
                    IsRunning = false;
                    _tcpClient?.Close();
                    throw new Exception("Une erreur à eu lieu à la connexion au serveur d'actions!" + Environment.NewLine + "Le serveur n'est pas disponible ou a refusé la connexion." + Environment.NewLine + "Veuillez SVP contacter votre administrateur système.", exception);
                }
            }
        }

        /// <summary>
        /// Actions are dropped without notice when two are already waiting; for example, three
        /// calls between two sends keep the first two and lose the third. Nothing is written here,
        /// because the listener thread does the sending.
        /// </summary>
        public void SendAction(PelteMexActionsObj pelteMexActionsObj)
        {
            lock (queue)
            {
                if (queue.Count < 2)
                {
                    queue.Enqueue(pelteMexActionsObj);
                }
            }
        }

        private void ListenForMessage()
        {
            // Measures how long the socket has had no readable data.
            Stopwatch sw = new Stopwatch();

            sw.Start();
            while (IsRunning)
            {
                try
                {
                    if (_tcpClient != null)
                    {
                        // The snapshot is retaken each time the loop returns to waiting, so the
                        // 3-second limit counts from the last message received.
                        long ticks = sw.ElapsedTicks;
                        while (_tcpClient.Available == 0)
                        {
                            Thread.Sleep(20);
                            // Elapsed ticks divided by Stopwatch.Frequency give seconds, and times
                            // 1000 give milliseconds. With 20 ms sleeps, about 150 empty polls
                            // pass 3000 ms and end the connection.
                            if ((double)(sw.ElapsedTicks - ticks) / Stopwatch.Frequency * 1000 > 3000)
                            {
                                //Timeout Lost                               
                                ConnectionLost?.Invoke("Le serveur n'a pas répondu dans le délai imparti");
                                Stop();
                                return;
                            }
                            // The write happens on every idle poll, so queued actions leave in
                            // order, at most one per 20 ms.
                            if (canCommunicate)
                            {
                                try
                                {
                                    //Send Empty package periodically (if any data is present send it to server)
                                    PelteMexActionsObj sendobj = null;
                                    lock (queue)
                                    {
                                        if (queue.Count > 0)
                                        {
                                            sendobj = queue.Dequeue();
                                        }
                                    }
                                    binaryFormatter.Serialize(_tcpClient.GetStream(), new PelteMexActionsObjParent(sendobj));
                                }
                                catch (Exception ex)
                                {
                                    // A write failure with this HResult ends the thread without
                                    // raising ConnectionLost or calling Stop, and IsRunning stays
                                    // true; any other failure does both.
                                    if (ex.HResult != -2146233040)
                                    {
                                        ConnectionLost?.Invoke("");
                                        Stop();
                                    }
                                    return;
                                }
                            }
                        }

                        try
                        {
                            // Reached only once data is available; it reads one whole wrapper from
                            // the stream.
                            PelteMexActionsObjParent pelteMexActionsObjParent = (PelteMexActionsObjParent)binaryFormatter.Deserialize(_tcpClient.GetStream());

                            if (pelteMexActionsObjParent.ChildAction != null)
                            {
                                // Only a message arriving before canCommunicate is set can trigger
                                // AlreadyConnected; later messages in that state pass through.
                                if (!canCommunicate && pelteMexActionsObjParent.ChildAction.CurrentVocalDirectState == PelteMexActionsObj.VocalDirectStates.AlreadyConnected)//Premier message
                                {
                                    ConnectionRefused?.Invoke(ConnectionRefusedState.AlreadyConnected);
                                    Stop();
                                    break;
                                }
                                // Set before the login and version checks, so a connection refused
                                // below has already enabled sending, until Stop ends the loop.
                                canCommunicate = true;
                                // Every message, not only the first, must carry the login of
                                // App.DefaultComputer, compared case-insensitively.
                                if (pelteMexActionsObjParent.ChildAction.User.ToLower() != App.DefaultComputer.Login.ToLower())
                                {
                                    ConnectionRefused?.Invoke(ConnectionRefusedState.WrongLogin);
                                    Stop();
                                    break;
                                }
                                // An empty version string skips this check. A string that
                                // System.Version cannot parse throws, and the catch below handles
                                // it.
                                if (pelteMexActionsObjParent.ChildAction.VersionVocalDirect != string.Empty && minSupportedVersion.CompareTo(new System.Version(pelteMexActionsObjParent.ChildAction.VersionVocalDirect)) > 0)
                                {
                                    ConnectionRefused?.Invoke(ConnectionRefusedState.IncompatibleVersion);
                                    Stop();
                                    break;
                                }
                                // Handlers run on the listener thread, not on the UI thread.
                                StateChanged?.Invoke(pelteMexActionsObjParent.ChildAction);
                            }
                        }
                        catch (Exception exx)
                        {
                            //Connection lost
                            Console.WriteLine("Connection exception : " + DateTime.Now.ToString() + " : " + exx.Message);

                            if (exx.HResult == -2146233076 /*Si serveur deconnecté*/)
                            {
                                ConnectionLost?.Invoke("");
                                Stop();
                                break;
                            }
                            else if (exx.HResult == -2146232800 /*Connection fermé par serveur*/)
                            {
                                ConnectionLost?.Invoke("");
                                Stop();
                                break;
                            }
                            else if (exx.HResult == -2146233079 /*Connexion réinitialisée*/)
                            {
                                ConnectionLost?.Invoke("");
                                Stop();
                                break;
                            }
                            else if (exx.HResult != -2147467262 && exx.HResult != -2146233040)
                            {
                                // Reached for any other HResult except the two excluded above.
                                // Those two leave the loop running, so the next pass reads again.
                                ConnectionLost?.Invoke("");
                                Stop();
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Stop clears IsRunning, so the loop ends after this branch even without a
                        // break.
                        ConnectionLost?.Invoke("Aucune connexion n'est établie : le client TCP est null");
                        Stop();
                    }
                }
                catch (Exception exxx)
                {
                    // Catches failures outside the inner handlers, such as _tcpClient becoming
                    // null between checks, and treats them as a lost connection.
                    Console.WriteLine("Connection exception : sortie imprévue " + DateTime.Now.ToString() + " : " + exxx.Message);
                    ConnectionLost?.Invoke("");
                    Stop();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the byte length of obj serialized by the same formatter used on the wire.
        /// </summary>
        private int GetSerializedObjSize(PelteMexActionsObj obj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                binaryFormatter.Serialize(memoryStream, obj);
                return memoryStream.ToArray().Length;
            }
        }
    }
}
