/*
 * Receives LXI event datagrams on a UDP multicast group and raises MessageArrived for each one on
 * the thread that started listening. Setup checks and stores the group, port and adapter, and must
 * run before StartListening. Each StartListening captures an AsyncOperation and begins one
 * blocking receive in ReceiveEventWorker on a pool thread. The worker parses the datagram, queues
 * the event args and calls PoolThreadReceiveCompleted, which posts MainThreadReceiveCompleted
 * through the captured operation. That method drains the queue, raises the events and calls
 * StartListening again to start the next receive. m_syncLock guards the two flags, and the queue
 * is locked on its own.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Agilent.TMFramework.Lxi.Event
{
    internal class LxiUdpMulticastListener
    {
        private delegate void ReceiveWorkerEventHandler(SendOrPostCallback completionMethodDelegate);

        private object m_syncLock = new object();

        /// <summary>
        /// Hands received event args from the pool thread to the thread that started listening;
        /// every access locks the queue itself.
        /// </summary>
        private Queue<LxiMessageArrivedEventArgs> m_queueMsgArrivedArgs =
            new Queue<LxiMessageArrivedEventArgs>();

        /// <summary>
        /// Event that indicates when an event is received on the UDP multicast socket
        /// </summary>
        public event LxiMessageArrivedEventHandler MessageArrived;

        /// <summary>
        /// Message built by the most recent receive, replaced on each datagram.
        /// </summary>
        private LxiEventMessage m_data;

        private int m_port;
        private IPAddress m_multiIPAddress;
        private IPAddress m_adapterIPAddress;

        private bool m_listening;
        /// <summary>
        /// While set, receiving goes on but arriving messages are dropped instead of raised.
        /// </summary>
        private bool m_listeningSuspended;

        private LxiUdpClient m_client;

        private AsyncOperation m_asyncOp;

        private SendOrPostCallback MainThreadReceiveCompletedDelegate;
        private SendOrPostCallback PoolThreadReceiveCompletedDelegate;

        public LxiUdpMulticastListener()
        {
            InitializeDelegates();
        }

        public void Setup(string multicastAddress, int port, string adapterAddress)
        {
            try
            {
                m_multiIPAddress = IPAddress.Parse( multicastAddress );
            }
            catch (Exception ex)
            {
                throw new ArgumentException(String.Format("Invalid address {0}", multicastAddress), "multicastAddress", ex);
            }
            if (m_multiIPAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException( String.Format("Multicast address {0} must be IPv4 address.", multicastAddress));
            }

            m_port = port;

            try
            {
                m_adapterIPAddress = IPAddress.Any;
                // A null or empty adapter address means any local interface.
                if (adapterAddress != null && (adapterAddress.Length > 0))
                {
                    m_adapterIPAddress = IPAddress.Parse(adapterAddress);
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(String.Format("Invalid address {0}", adapterAddress), "adapterAddress", ex);
            }
            if (m_adapterIPAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException( String.Format("Adapter address {0} must be IPv4 address.", adapterAddress));
            }

        }

        public void StartListening()
        {
            lock (m_syncLock)
            {
                m_listeningSuspended = false;
                m_listening = true;
            }

            // Posting completion ends an AsyncOperation, so every receive cycle needs a fresh one
            // to post back through.
            m_asyncOp = AsyncOperationManager.CreateOperation(null);

            // The client is created and joined only once and then reused across restarts until
            // StopListening closes it.
            if (m_client == null)
            {
                m_client = new LxiUdpClient(m_port, AddressFamily.InterNetwork, string.Empty);
                try
                {
                    m_client.JoinMulticastGroup( m_multiIPAddress, m_adapterIPAddress);
                }
                catch
                {
                    // A client without the membership is dropped, so the next start joins again.
                    m_client.Close();
                    m_client = null;
                    throw;
                }
            }

            ReceiveWorkerEventHandler receiveWorker = new ReceiveWorkerEventHandler(ReceiveEventWorker);
            // Starts exactly one receive; the next one is started only after
            // MainThreadReceiveCompleted calls StartListening.
            receiveWorker.BeginInvoke(PoolThreadReceiveCompletedDelegate, null, null);
        }

        public void SuspendListening()
        {
            lock (m_syncLock)
            {
                m_listeningSuspended = true;
            }
        }

        private void RaiseMessageArrived(object sender, LxiMessageArrivedEventArgs data)
        {
            lock (m_syncLock)
            {
                // Suspension is checked per message, so one that arrives while suspended is lost
                // and not delivered later.
                if (m_listeningSuspended) return;
            }

            if (MessageArrived != null)
            {
                MessageArrived(sender, data);
            }
        }

        public void StopListening()
        {
            lock (m_syncLock)
            {
                m_listening = false;
                m_listeningSuspended = false;
            }

            if (m_asyncOp != null)
            {
                try
                {
                    // Cause "operation completed" event, which want false listening flag to stop.
                    // (The async operation completed EventArgs will be ignored because listening
                    // has been stopped.)
                    LxiMessageArrivedEventArgs data =
                        new LxiMessageArrivedEventArgs(null, LxiEventTime.Now, null, false);
                    // Runs MainThreadReceiveCompleted once more with listening false, so it drains
                    // without restarting; the posted args are not queued and are never read.
                    // Ending the operation makes a later post from the pool thread throw
                    // InvalidOperationException, which PoolThreadReceiveCompleted catches.
                    m_asyncOp.PostOperationCompleted(MainThreadReceiveCompletedDelegate, data);
                }
                catch (InvalidOperationException) { }

                m_asyncOp = null;
            }

            // Closing the client breaks a pending Receive in the worker, which then leaves through
            // the SocketException handler.
            if (m_client != null)
            {
                m_client.Close();
                m_client = null;
            }
        }

        #region ASYNCRONOUS SOCKET FUNCTIONS FOR CLIENTS
        protected virtual void InitializeDelegates()
        {
            MainThreadReceiveCompletedDelegate = new SendOrPostCallback(MainThreadReceiveCompleted);
            PoolThreadReceiveCompletedDelegate = new SendOrPostCallback(PoolThreadReceiveCompleted);
        }

        // This method is executed on the main thread.
        private void MainThreadReceiveCompleted(object operationState)
        {
            LxiMessageArrivedEventArgs e = null;
            bool startListening = false;

            while (true)
            {

                lock (m_queueMsgArrivedArgs)
                {
                    // With only one receive in flight at a time, the queue normally holds a single
                    // entry here.
                    if (m_queueMsgArrivedArgs.Count == 0) break;
                    e = m_queueMsgArrivedArgs.Dequeue();
                }

                if (e != null)
                {
                    if (e.LxiMessage != null)
                    {
                        RaiseMessageArrived(this, e);
                        lock (m_syncLock)
                        {
                            // A handler may have called StopListening; draining stops at once and
                            // no receive is restarted, so any further entries stay queued.
                            if (!m_listening) return;
                        }
                        startListening = true;
                    }
                }
            }

            if (startListening)
            {
                // Restarts once after the drain, no matter how many messages were raised.
                StartListening();
            }
        }

        private void PoolThreadReceiveCompleted(object operationState)
        {
            // StopListening may clear m_asyncOp on another thread meanwhile.
            AsyncOperation asyncOp = m_asyncOp;
            if (asyncOp != null)
            {
                try
                {
                    // Event is on the pool thread (not main thread) so invoke on master thread
                    asyncOp.PostOperationCompleted(MainThreadReceiveCompletedDelegate, operationState);
                }
                catch (InvalidOperationException) { }
            }
        }

        private void ReceiveEventWorker(SendOrPostCallback onCompleteCallback)
        {
            Byte[] bytes = new Byte[0];
            IPEndPoint source = new IPEndPoint(IPAddress.Any, m_port);

            try
            {
                // Blocks until a datagram arrives and fills source with the sender's address.
                bytes = m_client.Receive(ref source);
                // The arrival time is taken before parsing, so parse time doesn't shift it.
                LxiEventTime eventTime = LxiEventTime.Now;

                // Create an Event handler with the mesage
                int offset = 0;
                // One event is parsed from the start of the datagram, and any bytes after it are
                // ignored.
                int length = bytes.Length;
                try
                {
                    m_data = LxiEventMessage.ParsePacketBytes(bytes, ref offset, ref length);
                }
                catch (Exception ex)
                {
                    // A malformed datagram is raised as an error event, and listening goes on.
                    m_data = new LxiEventMessage();
                    m_data.EventID = "LXIERROR";
                    m_data.Flags = LxiEventFlags.Error;
                    m_data.AddNote("Error parsing LXI Event packet: " + ex.Message + "\r\n");
                }
                m_data.AddNote("UDP Source: " + source.Address.ToString() + "\r\n");
                m_data.AddNote("When received: " + eventTime.ToLocalTimeString() + "\r\n");

                LxiMessageArrivedEventArgs e = new LxiMessageArrivedEventArgs(m_data, eventTime, source, true);

                lock (m_queueMsgArrivedArgs)
                {
                    m_queueMsgArrivedArgs.Enqueue(e);
                }

                // The callback is PoolThreadReceiveCompleted, run here on the pool thread.
                onCompleteCallback(null);

            }
            catch( SocketException ex ) // In the case that StopListening was called ...
            {
                if (ex.SocketErrorCode == SocketError.Interrupted)
                {
                    return;
                }
                // Any other socket error leaves the worker before the callback is called, so no
                // further receive is started.
                throw;
            }
        }
        #endregion
    }
}
