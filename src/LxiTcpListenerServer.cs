using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Timers;
using Agilent.TMFramework.Lxi.Timing;
using System.Runtime.Remoting;
using System.Collections;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// Summary description for LxiTcpListenerServer.
	/// 
	/// Expected there will only be on instance of this class per process.
	/// </summary>
	internal class LxiTcpListenerServer : MarshalByRefObject, ILxiTcpListenerServer
	{
		public const string IpcChannel = "Agilent.TMFramework.Lxi.Event.LxiTcpListener.IpcChannel";
		public const string IpcUriName = "Agilent.TMFramework.Lxi.Event.LxiTcpListener.IpcUriName";

		public LxiTcpListenerServer()
		{
			m_asynchCallback = new AsyncCallback(ClientCallbackCompleted);
			m_lxiTcpListener = new LxiTcpListener();
			m_lxiTcpListener.MessageArrived += new LxiMessageArrivedEventHandler(MessageArrivedHandler);
		}

		/// <summary>
		/// Sets the remote timeout for the tcp listener.
		/// </summary>
		/// <remarks>
		/// Clients will keep pinging this to keep alive.
		/// </remarks>
		public void SetRemoteTimeout(TimeSpan timeout)
		{
			lock (typeof(LxiTcpListenerServer))
			{
				s_remoteTimeout = timeout;
			}
		}

		public void Setup(int port)
		{
			m_port = port;
			if (m_lxiTcpListener == null)
				InitializeLxiTcpListener();

			m_lxiTcpListener.Setup(port);
		}

		/// <summary>
		/// Start listening on the underlying m_lxiTcpListener, and register
		/// the client so we know who to call back
		/// </summary>
		/// <param name="client">Callback interface for ontcpclients</param>
		public void StartListening(ILxiTcpListenerClient client)
		{
			// Clients are keyed by their remoting object URI, so the key is only meaningful for
			// MarshalByRefObject instances.
			if(client == null || !(client is MarshalByRefObject))
				return;

			lock(s_clients)
			{
				// Use UriString for unique key
				ClientAsyncCallbackState state = new ClientAsyncCallbackState(client);
				// Registering the same client again replaces its state and clears any queued
				// callbacks for it.
				s_clients[state.Key] = state;

				// Remove from list of suspended
				int idx = s_suspendedClients.IndexOfKey(state.Key);
				if(idx >= 0)
					s_suspendedClients.RemoveAt(idx);
			}

			// start tcp listener if stopped
			if (m_lxiTcpListener == null)
				InitializeLxiTcpListener();

			m_lxiTcpListener.StartListening();
		}

		public void SuspendListening(ILxiTcpListenerClient client)
		{
			if(client == null || !(client is MarshalByRefObject))
				return;

			lock(s_clients)
			{
				// Use UriString for unique key
				string key = ClientAsyncCallbackState.GetKey(client);
				// The indexer throws KeyNotFoundException if the client is not currently
				// listening.
				ClientAsyncCallbackState state = s_clients[key];
				
				// Move the state to the suspended clients container
				s_suspendedClients[key] = state;

				// Remove from listening clients
				s_clients.Remove(key);
			}
		}

		public void StopListening(ILxiTcpListenerClient client)
		{
			if (client == null || !(client is MarshalByRefObject))
				return;

			lock (s_clients)
			{
				string key = ClientAsyncCallbackState.GetKey(client);
				if (!s_clients.Remove(key))
					s_suspendedClients.Remove(key);

				// The socket listener stops only once no client is registered in either list. After
				// ShutdownServer there is no listener left to stop.
				if (s_clients.Count == 0 && s_suspendedClients.Count == 0 && m_lxiTcpListener != null)
					m_lxiTcpListener.StopListening();
			}
		}

		/// <summary>
		/// This must be called from within derived class since it is
		/// a MarshalbyRefObject.
		/// </summary>
		/// <returns>The lifetime lease</returns>
		public ILease GetLifetimeLease()
		{
			return (ILease) GetLifetimeService();
		}


		public TimeSpan DecrementRemoteTimeout(TimeSpan decrementTime)
		{
			lock (typeof(LxiTcpListenerServer))
			{
				s_remoteTimeout -= decrementTime;
				return s_remoteTimeout;
			}
		}
		public TimeSpan GetRemoteTimeout()
		{
			TimeSpan timeout;
			lock (typeof(LxiTcpListenerServer))
			{
				timeout = s_remoteTimeout;
			}
			return timeout;
		}

		/// <summary>
		/// Lease will provide default 5 minute lifetime
		/// </summary>
		/// <returns>ILease</returns>
		public override object InitializeLifetimeService()
		{
			// Get the current lifetime lease and set the remote timeout from its initial lease time.
			ILease lease = (ILease) base.InitializeLifetimeService();
			// The initial timeout is the lease time plus 200 ms, the same margin that Renewal
			// adds.
			s_remoteTimeout = lease.InitialLeaseTime + TimeSpan.FromMilliseconds(200);
			return lease;
		}

		public void ShutdownServer()
		{
			if (m_lxiTcpListener != null)
			{
				m_lxiTcpListener.StopListening();
				m_lxiTcpListener = null;
			}

			lock (s_clients)
			{
				s_clients.Clear();
				s_suspendedClients.Clear();
			}
		}

		private void MessageArrivedHandler(object sender, LxiMessageArrivedEventArgs args)
		{
			if (LxiTcpListener.TraceReceive)
			{
				LxiEventTime nowTime = LxiEventTime.Now;
				String seq = "[0] ";
				if (args.LxiMessage != null)
				{
					seq = String.Format("[{0} {1}] ", args.LxiMessage.Sequence,
						args.LxiMessage.Time.ToUtcTime().ToString("mm':'ss'.'FFFFFFF"));
				}
				Console.WriteLine(seq + "LxiTcpListenerServer.MessageArrived: " + args.ReceivedTimeStamp.ToLocalTimeString() + " at " + nowTime.ToLocalTimeString());
			}

			lock (s_clients)
			{
				// Each client has at most one remote call in flight. While a call is still
				// running, later messages queue up for that client, so every client receives
				// messages in order.
				for(int idx = s_clients.Count - 1; idx >= 0; --idx)
				{
					ClientAsyncCallbackState state = s_clients.Values[idx];
					lock (state.SyncLock)
					{
						if (!state.CallbackInProgress)
						{
							state.CallbackInProgress = true;
							state.RemoteAsyncDelegate.BeginInvoke(this, args, m_asynchCallback, state);
						}
						else
						{
							state.QueueReceiveArgs.Enqueue(args);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs when a remote callback completes. It either sends the next queued message for that
		/// client or marks the client idle. If the call failed, the client is removed and its
		/// queued messages are discarded.
		/// </summary>
		private void ClientCallbackCompleted(IAsyncResult result)
		{
			// Indicate that this thread is not using the remote callback delegate, so we know
			// to call BeginInvoke again when new messages arrive.
			ClientAsyncCallbackState state = (ClientAsyncCallbackState)result.AsyncState;

			// EndInvoke will throw RemotingException if there is an error.
			// This includes a timeout of a remote object.
			try
			{
				state.RemoteAsyncDelegate.EndInvoke(result);

				// See if there is another message in the queue
				lock (state.SyncLock)
				{
					if (state.QueueReceiveArgs.Count > 0)
					{
						LxiMessageArrivedEventArgs args = state.QueueReceiveArgs.Dequeue();

						state.RemoteAsyncDelegate.BeginInvoke(this, args, m_asynchCallback, state);
					}
					else
					{
						state.CallbackInProgress = false;
					}
				}
			}
			catch (Exception)
			{
				// Maybe the caller has been shut down.  Free the client.
				lock (s_clients)
				{
					s_clients.Remove(state.Key);
				}
			}
		}

		/// Simple container to store key, delegate, and queue for client.
		private class ClientAsyncCallbackState
		{
			public ClientAsyncCallbackState(ILxiTcpListenerClient client)
			{
				if(client == null)
					throw new ArgumentException("'client' must not be null.");

				m_client = client;
				m_remoteAsyncDelegate = new LxiMessageArrivedClientHandler(client.LxiMessageArrived);
			}

			/// key is the object URI of the client
			public string Key
			{
				get {return GetKey(m_client);}
			}

			public static string GetKey(ILxiTcpListenerClient client)
			{
				if(client == null)
					return string.Empty;

				if(!(client is MarshalByRefObject))
					return string.Empty;

				// The object URI is unique per marshalled client, so it works as a dictionary key.
				return System.Runtime.Remoting.RemotingServices.GetObjectUri((MarshalByRefObject)client);
			}

			public LxiMessageArrivedClientHandler RemoteAsyncDelegate
			{
				get {return m_remoteAsyncDelegate;}
			}

			public bool CallbackInProgress
			{
				get {return m_callbackInProgress;}
				set {m_callbackInProgress = value;}
			}

			public Queue<LxiMessageArrivedEventArgs> QueueReceiveArgs
			{
				get {return m_queueMsgArrivedArgs;}
			}

			public object SyncLock
			{
				get {return m_syncLock;}
			}

			private bool m_callbackInProgress;
			private LxiMessageArrivedClientHandler m_remoteAsyncDelegate;
			private ILxiTcpListenerClient m_client;
			private Queue<LxiMessageArrivedEventArgs> m_queueMsgArrivedArgs = new Queue<LxiMessageArrivedEventArgs>();
			private object m_syncLock = new object();
		}

		private void InitializeLxiTcpListener()
		{
			// Create the object which listens for messages
			m_lxiTcpListener = new LxiTcpListener();
			m_lxiTcpListener.Setup(m_port);
			m_lxiTcpListener.MessageArrived += new LxiMessageArrivedEventHandler(MessageArrivedHandler);
		}

		/// <summary>
		/// Remote callback to a client for LxiEvent arrival.
		/// </summary>
		private delegate object LxiMessageArrivedClientHandler(object sender, LxiMessageArrivedEventArgs args);

		private static TimeSpan s_remoteTimeout = new TimeSpan(0, 1, 0);
		private static SortedList<string, ClientAsyncCallbackState> s_clients = new SortedList<string, ClientAsyncCallbackState>();
		private static SortedList<string, ClientAsyncCallbackState> s_suspendedClients = new SortedList<string, ClientAsyncCallbackState>();

		private LxiTcpListener m_lxiTcpListener;

		/// <summary>
		/// Completion callback for the asynchronous client callbacks.
		/// </summary>
		private AsyncCallback m_asynchCallback;

		private int m_port = DestinationPath.LxiPort;
	}
}
