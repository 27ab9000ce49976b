using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	///		The LXI TCP Listener object.
	/// </summary>
    class LxiTcpListener : MarshalByRefObject
    {
        // Types
        // -----
        delegate void ConnectionWorkerEventHandler(SendOrPostCallback connectCompleteDelegate);
        /// <summary>
        /// Both worker delegates are started with BeginInvoke, so they run on thread-pool threads.
        /// </summary>
        delegate void ReceiveWorkerEventHandler(LxiTcpReceiveState receiveState, SendOrPostCallback completionMethodDelegate);
		// Variables
		// ---------
        private int m_port;
        private bool m_listening = false;
        private bool m_listeningSuspended = false;

        /// <summary>
        /// Guards m_listening, m_listeningSuspended, m_receiveClients and stopping the listener.
        /// The packet queue uses its own lock.
        /// </summary>
        private object m_syncLock = new object();
        /// <summary>
        /// An AsyncOperation captures the SynchronizationContext current when it is created and can
        /// post completion only once, so a new one is made for every accept.
        /// </summary>
        private AsyncOperation m_asyncConnectListenOp;
        private TcpListener m_connectionListener;
        private List<TcpClient> m_receiveClients = new List<TcpClient>();
        private Queue<LxiTcpReceiveState> m_queueReceiveState = new Queue<LxiTcpReceiveState>();

        public LxiTcpListener()
        {
            InitializeDelegates();
        }

        #region Initialization
        protected virtual void InitializeDelegates()
        {
            MainThreadConnectCompletedDelegate   = new SendOrPostCallback(MainThreadConnectCompleted);
            PoolThreadConnectCompletedDelegate   = new SendOrPostCallback(PoolThreadConnectCompleted);
        }
        #endregion
        #region delegate Call backs
        /// <summary>
        /// Runs on the captured context. It hands a new client to a pool read, then queues the next
        /// accept. Once listening has stopped, no further accept is started.
        /// </summary>
        void MainThreadConnectCompleted(object operationState)
        {
            lock (m_syncLock)
            {
                if (!m_listening) return;
            }

            TcpClient client = operationState as TcpClient;
            LxiTcpReceiveState rs = null;
            if (client != null) rs = new LxiTcpReceiveState(client);
            if (rs != null && rs.TcpClient != null) // we got a connection
            {
                rs.AsyncOp = AsyncOperationManager.CreateOperation(null);
                ReceiveWorkerEventHandler receiveWorker = new ReceiveWorkerEventHandler(this.ReceiveEventWorker);
                receiveWorker.BeginInvoke(rs, null, null, null);
            }

            // start the next read
            m_asyncConnectListenOp = AsyncOperationManager.CreateOperation(null);
            ConnectionWorkerEventHandler connection = new ConnectionWorkerEventHandler(this.ConnectionWorker);
            connection.BeginInvoke(PoolThreadConnectCompletedDelegate, null, null);
        }

        void PoolThreadConnectCompleted(object operationState)
        { // call the main thread operation
            if (m_asyncConnectListenOp != null)
                m_asyncConnectListenOp.PostOperationCompleted(MainThreadConnectCompletedDelegate, operationState);
        }

        /// <summary>
        /// Runs on a pool thread. The listener is created once and reused for every later accept
        /// until StopListening discards it.
        /// </summary>
        void ConnectionWorker(SendOrPostCallback onCompleteCallback)
        {
            lock (m_syncLock)
            {
                m_listening = true;
                m_listeningSuspended = false;
            }

            if (m_connectionListener == null)
            {
                IPEndPoint localEP = new IPEndPoint(IPAddress.Any, m_port);
                m_connectionListener = new TcpListener(localEP);
                m_connectionListener.ExclusiveAddressUse = false;
                Socket sock = m_connectionListener.Server;
                // Socket options must be set before Start binds the socket. ReuseAddress lets the
                // port be bound again while earlier connections linger.
                if (!sock.IsBound) sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                m_connectionListener.Start();
            }

            TcpClient tcpClient = null;
            try
            {
            	// Blocks until an instrument connects or StopListening stops the listener.
            	tcpClient = m_connectionListener.AcceptTcpClient();
            }
            catch (SocketException e)
            {
                // Stopping the listener aborts the blocking accept with a WSACancelBlockingCall
                // error. That ends this worker without calling back; other socket errors
                // propagate.
                if (e.Message.IndexOf("WSACancelBlockingCall") > 0)
                    return;
                throw;
            }

            // Recorded so StopListening can close it and ReceiveCompleted can tell whether it is
            // still open.
            lock (m_syncLock) { m_receiveClients.Add(tcpClient); }

            onCompleteCallback(tcpClient);
        }

        /// <summary>
        /// Runs on the thread that finished a read. It takes one queued buffer and raises one
        /// event per packet. It then queues a fresh read for the client of that buffer, which
        /// starts with the rest of a packet that the end of the buffer cut off.
        /// </summary>
        void ReceiveCompleted()
        {
            LxiTcpReceiveState packetData = null;
            int offset = 0, length = 0;
            LxiEventTime currentTime = LxiEventTime.Now;

            if (TraceReceive)
            {
                Console.WriteLine("ReceiveCompleted entered at " + currentTime.ToLocalTimeString() + " with " + m_queueReceiveState.Count + " Events");
            }

            // go through the queue and process the packets
            while (true)
            {
                // get the next event packet if there is one.
                lock (m_queueReceiveState)
                {
                    if (m_queueReceiveState.Count == 0) break;
                    packetData = m_queueReceiveState.Dequeue();
                }

                // grab a byte array that contains one or more packets
                // going to each peel a packet out and queue the arguments
                offset = 0;
                length = packetData.BytesRead;
                // One read may hold several packets. Parsing advances offset and reduces length,
                // and the loop stops when length reaches 0 or the rest is kept for the next read.
                do // more packets?? process them.
                {
                    LxiMessageArrivedEventArgs args = BuildReceiveArguments(packetData, ref offset, ref length);
                    if (args == null)
                        break;
                    if (TraceReceive)
                    {
                    	string msg = String.Format("[{0} {1}] ", args.LxiMessage.Sequence, args.LxiMessage.Time.ToUtcTime().ToString("mm':'ss'.'FFFFFFF"));
                        Console.WriteLine(msg + "ReceiveCompleted: " + packetData.Timestamp.ToLocalTimeString() + " at " + currentTime.ToLocalTimeString());
                    }
                    if (args.LxiMessage != null)
                        RaiseEventReceived(this, args);
                }
                while (length > 0);
                // Each completed read queued one buffer, so taking one keeps every client read.
                break;
            }

            // ok, that took one buffer from the packet queue. See if we have more data...
            if (packetData == null) // oops
                return;

            // reset for another receive on the same machine/interface pair
            lock (m_syncLock)
            {
                if (!m_listening) return;
                // A client closed on a zero-byte read or by StopListening is no longer in the list
                // and gets no further read.
                if (!m_receiveClients.Contains(packetData.TcpClient)) return;
            }

            // A new state object per read keeps the next read from sharing fields with the state
            // just processed.
            LxiTcpReceiveState state = new LxiTcpReceiveState(packetData.TcpClient);
            // Only a kept rest needs a buffer larger than the one the state already owns.
            if (length > 0)
            {
                state.Buffer = new byte[length + DefaultMaxLxiPacketSize];
                Array.Copy(packetData.Buffer, offset, state.Buffer, 0, length);
                state.BytesRead = length;
            }
            state.AsyncOp = AsyncOperationManager.CreateOperation(null);
            ReceiveWorkerEventHandler receiveWorker = new ReceiveWorkerEventHandler(this.ReceiveEventWorker);
            receiveWorker.BeginInvoke(state, null, null, null);
        }

        private void ReceiveEventWorker(LxiTcpReceiveState receiveState, SendOrPostCallback onCompleteCallback)
        {
            if (receiveState == null)
                return;
            // A read never asks for more than 1472 bytes and goes after any bytes kept from the
            // previous read, so a packet may arrive over several reads.
            if (receiveState.Buffer == null || receiveState.Buffer.Length < DefaultMaxLxiPacketSize)
                receiveState.Buffer = new byte[DefaultMaxLxiPacketSize];

            NetworkStream ns = receiveState.TcpClient.GetStream();
            receiveState.ReadPending = true;
            ns.BeginRead(receiveState.Buffer, receiveState.BytesRead, DefaultMaxLxiPacketSize, new AsyncCallback(this.AsynchReadCompleted), receiveState);
        }

        /// <summary>
        /// Runs on an I/O completion thread.
        /// </summary>
        private void AsynchReadCompleted(IAsyncResult result)
        {
            LxiEventTime currentTime = LxiEventTime.Now;
            LxiTcpReceiveState packetState = result.AsyncState as LxiTcpReceiveState;
            if (packetState == null) // error
                return;

            lock (m_syncLock)
            {
                if (!m_listening) return;             // oops  
                int bytesRead = 0;
                try
                {
                    bytesRead = packetState.TcpClient.GetStream().EndRead(result);
                }
                catch (IOException)
                {
                    // The instrument reset or aborted the connection, so it is closed below.
                }
                packetState.BytesRead += bytesRead;
                packetState.Timestamp = currentTime;

                // Zero bytes means the peer closed. Closing and removing the client ends its chain
                // of reads.
                if (!packetState.TcpClient.Connected || bytesRead == 0) // connection closed (probably)
                {
                    // A reset connection has no stream left to close.
                    if (packetState.TcpClient.Connected)
                        packetState.TcpClient.GetStream().Close();
                    packetState.TcpClient.Close();
                    m_receiveClients.Remove(packetState.TcpClient);
                    return;
                }
                packetState.Endpoint = packetState.TcpClient.Client.RemoteEndPoint;
            }

            // ok, we've got some data. Enqueue it, and then Call the receive completed code.
            lock (m_queueReceiveState)
            {
                m_queueReceiveState.Enqueue(packetState);
            }

            if (TraceReceive)
                Console.WriteLine("AsynchReadCompleted: " + packetState.Timestamp.ToString());

            packetState.ReadPending = false;
            ReceiveCompleted();
        }

        private LxiMessageArrivedEventArgs BuildReceiveArguments(LxiTcpReceiveState state, ref int offset, ref int length)
        {
            LxiEventMessage message = null;
            try
            { // Grab the next packet of bytes from the offset.
                message = LxiEventMessage.ParsePacketBytes(state.Buffer, ref offset, ref length);
            }
            catch (Exception e)
            {
                // A rest shorter than the largest packet may be one that the end of the read cut
                // off. It is kept for the next read; see ReceiveCompleted.
                if (length < DefaultMaxLxiPacketSize)
                    return null;
                message = new LxiEventMessage();
                message.EventID = "LXIERROR";
                message.Flags = LxiEventFlags.Error;
                // Forces the packet loop to end, dropping the rest of this buffer. The error
                // message is still raised.
                length = 0;
                message.AddNote("Error parsing LXI Event packet: " + e.Message + "\r\n");
            }

            message.AddNote("TCP Source: " + state.Endpoint.ToString() + "\r\n");
            message.AddNote("When received: " + state.Timestamp.ToLocalTimeString() + "\r\n");

            LxiMessageArrivedEventArgs args = new LxiMessageArrivedEventArgs(message, state.Timestamp, state.Endpoint, false);

            return args;
        }

        #endregion
		#region Methods
        public void Setup(int port)
        {
            m_port = port;
        }
        /// <summary>
        /// Clears any suspension. m_listening is set by the worker, not here.
        /// </summary>
        public void StartListening()
        {
            lock (m_syncLock)
            {
                if (m_listeningSuspended)
                    m_listeningSuspended = false;
                if (m_listening) 
                    return;
            }

            // Call this from the thread whose context should run connect completions, such as the
            // UI thread.
            m_asyncConnectListenOp = AsyncOperationManager.CreateOperation(null);
            ConnectionWorkerEventHandler connection = new ConnectionWorkerEventHandler(this.ConnectionWorker);
            connection.BeginInvoke(PoolThreadConnectCompletedDelegate, null, null);
        }

        /// <summary>
        /// Accepting and reading go on; only the raising of events stops.
        /// </summary>
        public void SuspendListening()
        {
            lock (m_syncLock)
            {
                if (!m_listening)
                    throw new ApplicationException("Cannot suspend listening if it has not been started.");

                m_listeningSuspended = true;
            }
        }
        /// <summary>
        /// Stopping the listener breaks the blocked accept. Reads still in flight see m_listening
        /// false and return.
        /// </summary>
        public virtual void StopListening()
        {
            lock (m_syncLock)
            {
                m_listening = false;
                m_listeningSuspended = false;

                if (m_connectionListener != null)
                { m_connectionListener.Stop(); m_connectionListener = null; }

                foreach (TcpClient tcpClient in m_receiveClients)
                {
                    if (tcpClient.Connected)
                    {
                        tcpClient.GetStream().Close();
                        tcpClient.Close();
                    }
                }
                m_receiveClients.Clear();
            }
        }

        #endregion
        #region Methods: Event Management & Invocation

        public event LxiMessageArrivedEventHandler MessageArrived;

        private void RaiseEventReceived(object sender, LxiMessageArrivedEventArgs data)
        {
            // Packets read while suspended are parsed and then discarded, not kept for later.
            if (MessageArrived != null && !m_listeningSuspended)
                MessageArrived(sender, data);
        }

        #endregion

        /// <summary>
        ///		The IPC remoting channel name, located in the system by the agent.
        /// </summary>
        public const string IpcChannel = @"Agilent.TMFramework.Lxi.Event.LxiTcpListener.IpcChannel";
        /// <summary>
        ///		The IPC remoting URI name, located in the system by the agent.
        /// </summary>
        public const string IpcUriName = @"Agilent.TMFramework.Lxi.Event.LxiTcpListener.IpcUriName";

        /// <summary>
        /// When true, each read and packet is written to the console with its timing.
        /// </summary>
        internal static bool TraceReceive = false;
        public const int DefaultMaxLxiPacketSize = 1472;
        private SendOrPostCallback PoolThreadConnectCompletedDelegate;
        private SendOrPostCallback MainThreadConnectCompletedDelegate;
    }
}
