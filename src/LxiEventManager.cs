using System;
using System.Net;
using System.Runtime.Remoting.Channels.Tcp;
using System.Collections.Generic;
using System.Threading;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// LxiMessageArrivedEventArgs - Event arguments for rising an event that an LXI 
	/// message has arrived.
	/// </summary>
	[Serializable]
	public class LxiMessageArrivedEventArgs : EventArgs
	{
		#region Data Members
		private LxiEventMessage m_lxiMessage;
		private LxiEventTime m_receivedTimeStamp;
		private EndPoint m_remoteEndPoint;
		private bool m_receivedViaUdp;
		#endregion // Data members

		/// <summary>
		/// EventArgs for the MessageArrived event.
		/// </summary>
		public LxiMessageArrivedEventArgs(LxiEventMessage message, LxiEventTime receivedTimeStamp, 
			EndPoint remoteEndPoint, bool receivedViaUdp)
		{
			m_lxiMessage = message;
			m_receivedTimeStamp = receivedTimeStamp;
			m_remoteEndPoint = remoteEndPoint;
			m_receivedViaUdp = receivedViaUdp;
		}

		#region Properties
		/// <summary>
		/// A copy of the LxiEventMessage that was sent to this device.
		/// </summary>
		public LxiEventMessage LxiMessage
		{
			get { return m_lxiMessage; }
		}

		/// <summary>
		/// None Core LXI. The device's synchronized hardware clock value at the time the device noticed
		/// its local HF gate go active.
		/// </summary>
		public LxiEventTime ReceivedTimeStamp
		{
			get { return m_receivedTimeStamp; }
		}

		/// <summary>
		/// None Core LXI. The TCP or UDP end point from which the LxiEventMessage was sent.
		/// </summary>
		public EndPoint RemoteEndPoint
		{
			get { return m_remoteEndPoint; }
		}

		/// <summary>
		/// None Core LXI. Indicates whether the message was sent over UDP multicast or TCP unicast.
		/// </summary>
		public bool ReceivedViaUdp
		{
			get { return m_receivedViaUdp; }
		}
		
		#endregion // Properties
	}

	/// <summary>
	/// LxiEventManager - A test instrument can exchange LXI events with other instruments (SCPI based)
	/// and SICL based products. 
	/// </summary>
	public class LxiEventManager : IDisposable
	{
		private enum ListeningState
		{
			NotListening,
			Suspended,
			Listening
		}

		#region Data Members
		private LxiTcpListenerClient m_tcpListenerRemoteAccess;
		private LxiUdpMulticastListener m_udpListener;
		private ListeningState m_listeningState = ListeningState.NotListening;
		private int m_receivePort = DestinationPath.LxiPort;
		private string m_adapterAddress = string.Empty;
		private SortedList<string, DestinationConnection> m_connections = new SortedList<string,DestinationConnection>();
		private SortedList<string, DestinationConnection> m_endpoints = new SortedList<string,DestinationConnection>();
		private bool m_syncReceiveWaiting = false;
		private Queue<LxiEventMessage> m_lxiEventMessageQueue = new Queue<LxiEventMessage>();

		#endregion

		#region Constructors
		/// <summary>
		/// LxiEventManager - A test instrument can exchange LXI events with other instruments (SCPI based)
		/// and SICL based products. 
		/// </summary>
		public LxiEventManager()
		{
		}

		#endregion // Constructors

		#region Destructors
		/// <summary>
		/// CleanUp - implement IDisposable
		/// </summary>
		public void Dispose()
		{
			CloseAllConnections();
		}

		#endregion // Destructors

		#region Properties
		/// <summary>
		/// None Core LXI. Set the IP Address of the network adapter that this LxiEventManager will use for opening
		/// TCP and UDP ports for sending events.
		/// </summary>
		public string AdapterAddress
		{
			get { return m_adapterAddress; }
			set
			{
				// Changing the adapter closes every send connection and stops listening, because
				// the connections and the UDP listener were opened with the old adapter address.
				if (m_adapterAddress != value)
				{
					m_adapterAddress = value;
					CloseAllConnections();
				}
			}
		}

		#endregion // Properties

		#region Methods
		/// <summary>
		/// None Core LXI. Open a DestinationConnection for this EventManager to send outbound 
		/// LxiEventMessage events.
		/// </summary>
		public void OpenSendConnection(DestinationPath path)
		{
			GetOpenConnection(path);
		}

		/// <summary>
		/// None Core LXI. Close this DestinationConnection as an outbound send path for LxiEventMessages.
		/// </summary>
		public void CloseSendConnection(DestinationPath path)
		{
			RemoveDestinationConnection(path);
		}

			/// <summary>
		/// Core LXI. Close the DestinationConnection for which this EventManager will send events.
		/// Open a DestinationConnection for
		/// this EventManager to send outbound LxiEventMessage events.  The newPath can have the
		/// same or different destinations as the oldPath.
		/// </summary>
		public void ChangeSendConnection(DestinationPath oldPath, DestinationPath newPath)
		{
			// If oldPath has no connection yet, one is added for newPath and opened on its first
			// send.
			DestinationConnection connection = FindConnection(oldPath);
			if (connection == null)
			{
				AddConnection(newPath);
				return;
			}

			// Is any destination in the new path already in the list?
			string badEndpoint = FindDuplicateEndpoint(newPath, connection);
			if (badEndpoint != string.Empty)
			{
				throw new ArgumentException(string.Format(
					"The path '{0}' contains the already-open destination '{1}'",
					newPath.ToString(), badEndpoint));
			}

			connection.DestinationPath = newPath;
			// Remove happens before Add because Add throws if the key is already present. When
			// newPath has the same text as oldPath, the entry is simply replaced.
			m_connections.Remove(oldPath.ToString());
			m_connections.Add(newPath.ToString(), connection);

			// All old endpoints are removed first, so the loop after this one puts back any that
			// also appear in newPath.
			foreach (Destination destination in oldPath.Destinations)
			{
				if (m_endpoints.ContainsKey(destination.ToString()))
				{
					m_endpoints.Remove(destination.ToString());
				}
			}

			foreach (Destination destination in newPath.Destinations)
			{
				if (!m_endpoints.ContainsKey(destination.ToString()))
				{
					m_endpoints.Add(destination.ToString(), connection);
				}
			}
		}

		public void SendEvent(string eventID, DestinationPath path, int domain)
		{
			DestinationConnection connection = GetOpenConnection(path);
			connection.SendEvent(eventID, domain);
		}

		/// <summary>
		/// Call SendEvent to send an LXI Event.  SendEvent will look for an open connection to use for
		/// sending the event.  If no connection is open, SendEvent will open and use one.
		/// </summary>
		public void SendEvent(string eventID, DestinationPath path)
		{
			SendEvent(eventID, path, LxiEventMessage.DefaultDomain);
		}

		/// <summary>
		/// Call SendEvent to send an LXI Event.  SendEvent will look for an open connection to use for
		/// sending the event.  If no connection is open, SendEvent will open and use one.
		/// </summary>
		public void SendEvent(string eventID)
		{
			SendEvent(eventID, DestinationPath.DefaultDestinationPath, LxiEventMessage.DefaultDomain);
		}

		/// <summary>
		/// Call SendEvent to send an LXI Event.  SendEvent will look for an open connection to use for
		/// sending the event.  If no connection is open, SendEvent will open and use one.
		/// </summary>
		public void SendEvent(LxiEventMessage message)
		{
			SendEvent(message, DestinationPath.DefaultDestinationPath);
		}

		/// <summary>
		/// Call SendEvent to send an LXI Event.  SendEvent will look for an open connection to use for
		/// sending the event.  If no connection is open, SendEvent will open and use one.
		/// </summary>
		public void SendEvent(LxiEventMessage message, DestinationPath path)
		{
			DestinationConnection connection = GetOpenConnection(path);
			connection.SendEvent(message);
		}

		/// <summary>
		/// Start this LxiEventManager listening for inbound LxiEventMessages.  All of the inbound
		/// message notification methods (i.e. StartMessageNotification,
		/// StopMessageNotification, ReceiveEvent and MessageArrived delegate) are independent of all
		/// other inbound message notification methods.
		/// </summary>
		public void StartMessageNotification()
		{
			StartMessageNotification(DestinationPath.LxiPort);
		}

		/// <summary>
		/// Start this LxiEventManager listening for inbound LxiEventMessages.  All of the inbound
		/// message notification methods (i.e. StartMessageNotification,
		/// StopMessageNotification, ReceiveEvent and MessageArrived delegate) are independent of all
		/// other inbound message notification methods.
		/// </summary>
		public void StartMessageNotification(int port)
		{
			// A port of zero or less falls back to the standard LXI port.
			if (port <= 0)
			{
				port = DestinationPath.LxiPort;
			}

			// Changing the port while listening or suspended tears down both listeners, so they
			// are rebuilt below for the new port.
			if (port != m_receivePort && m_listeningState != ListeningState.NotListening)
			{
				StopMessageNotification();
			}

			// The TCP listener is set up on the new port when it is created. The check further
			// down calls Setup again only for an existing listener whose port has changed.
			if (m_tcpListenerRemoteAccess == null)
			{
				try
				{
					m_tcpListenerRemoteAccess = new LxiTcpListenerClient();
				}
				catch (Exception ex)
				{
					throw new ApplicationException("Unable to access remote LxiTcpListener ", ex);
				}

				m_tcpListenerRemoteAccess.Setup(port);
				m_receivePort = port;
				m_tcpListenerRemoteAccess.MessageArrived += OnMessageArrived;
			}

			if (port != m_receivePort)
			{
				m_tcpListenerRemoteAccess.Setup(port);
			}

			m_receivePort = port;
			m_tcpListenerRemoteAccess.StartListening();

			if (m_udpListener == null)
			{
				m_udpListener = new LxiUdpMulticastListener();
				m_udpListener.MessageArrived += OnMessageArrived;
			}

			// The UDP listener is set up only when coming from NotListening. Resuming from
			// Suspended reuses its existing multicast settings.
			if (m_listeningState == ListeningState.NotListening)
			{
				m_udpListener.Setup(DestinationPath.LxiUdpAddress, port, m_adapterAddress);
			}

			m_udpListener.StartListening();
			m_listeningState = ListeningState.Listening;
		}

		/// <summary>
		/// Suspend receipt of LXI Events which have the destination of this instrument.
		/// </summary>
		public void SuspendMessageNotification()
		{
			if (m_tcpListenerRemoteAccess != null)
			{
				m_tcpListenerRemoteAccess.SuspendListening();
			}
			if (m_udpListener != null)
			{
				m_udpListener.SuspendListening();
			}
			m_listeningState = ListeningState.Suspended;
		}

		/// <summary>
		/// Stop receipt of LXI Events which have the destination of this instrument.
		/// </summary>
		public void StopMessageNotification()
		{
			if (m_tcpListenerRemoteAccess != null)
			{
				m_tcpListenerRemoteAccess.MessageArrived -= OnMessageArrived;
				m_tcpListenerRemoteAccess.Dispose();
				m_tcpListenerRemoteAccess = null;
			}
			if (m_udpListener != null)
			{
				m_udpListener.StopListening();
				m_udpListener = null;
			}
			m_listeningState = ListeningState.NotListening;
		}

		/// <summary>
		/// Wait for a LXI event of a specific type.
		/// </summary>
		public LxiEventMessage ReceiveEvent(string desiredEventID, int timeoutMilliseconds)
		{
			return ReceiveEvent(desiredEventID, timeoutMilliseconds, LxiEventMessage.DefaultDomain);
		}

		/// <summary>
		/// Wait for a LXI event of a specific type and domain.
		/// </summary>
		public LxiEventMessage ReceiveEvent(string desiredEventID, int timeoutMilliseconds, int domain)
		{
			// Captures the caller's listening state so the finally block can put it back. A call
			// made while not listening starts the listeners only for this wait and stops them
			// again afterward.
			ListeningState startListeningState = m_listeningState;
			int msDelayed = 0;
			LxiEventMessage eventToReturn;
			try
			{
				// Set before listening starts so that no message arriving during the wait is lost.
				// OnMessageArrived queues messages only while this flag is true.
				m_syncReceiveWaiting = true;

				LxiEventMessage receivedEvent = null;
				// "All" is matched without regard to case, and it still must match the domain. Any
				// other ID is compared with case, and a null ID throws here before any listening
				// starts.
				bool wantAll = desiredEventID.ToUpper() == "All".ToUpper();
				if (m_listeningState != ListeningState.Listening)
				{
					StartMessageNotification(m_receivePort);
				}
				for (;;)
				{
					lock (m_lxiEventMessageQueue)
					{
						receivedEvent = null;
						if (m_lxiEventMessageQueue.Count > 0)
						{
							receivedEvent = m_lxiEventMessageQueue.Dequeue();
						}
					}

					if (receivedEvent != null)
					{
						// A message whose domain or ID does not match is dropped for good, so it
						// will not be seen by a later ReceiveEvent call. The loop goes on draining
						// the queue without sleeping.
						if (receivedEvent.Domain == domain &&
							(wantAll || receivedEvent.EventID == desiredEventID))
						{
							break;
						}
						continue;
					}

					// The timeout counts only the time spent sleeping, in 50 ms steps, so the real
					// wait can be longer. For example, a timeout of 120 gives three sleeps (150
					// ms) before the throw. A timeout of zero or less throws as soon as the queue
					// is empty.
					if (msDelayed < timeoutMilliseconds)
					{
						Thread.Sleep(50);
						msDelayed += 50;
						continue;
					}

					throw new TimeoutException(string.Format(
						"ReceiveEvent did not receive event '{0}' within the timeout of {1} milliseconds.",
						desiredEventID, timeoutMilliseconds));
				}

				eventToReturn = receivedEvent;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				lock (m_lxiEventMessageQueue)
				{
					// Clearing the queue and dropping the flag under the same lock means messages
					// left over from this wait never reach the next call.
					m_lxiEventMessageQueue.Clear();
					m_syncReceiveWaiting = false;
				}

				// Only Suspended and NotListening are put back. If the call started while
				// Listening, the state did not change here.
				if (startListeningState != m_listeningState)
				{
					switch (startListeningState)
					{
						case ListeningState.Suspended:
							SuspendMessageNotification();
							break;

						case ListeningState.NotListening:
							StopMessageNotification();
							break;
					}
				}
			}

			return eventToReturn;
		}

		/// <summary>
		/// Access the next LXI event sequence ID.  You will only need this in cases when
		/// you are sending LXI events through another connectivity mechanism other than LxiEventManager.
		/// </summary>
		public int GetNextLxiSequenceId(DestinationPath path, int domain)
		{
			DestinationConnection connection = FindConnection(path);
			if (connection == null)
			{
				connection = AddConnection(path);
			}
			if (connection != null)
			{
				return connection.GetNextLxiSequenceId(domain);
			}
			// Returns zero only when no connection exists. AddConnection either returns a
			// connection or throws.
			return 0;
		}

		#region Notification Event Methods
		/// <summary>
		/// Event which is fired whenever the LXI Event comes in.
		/// </summary>
		public event LxiMessageArrivedEventHandler MessageArrived;

		/// <summary>
		/// May run on a listener thread. The queue is filled only while a ReceiveEvent call is
		/// waiting, but the MessageArrived event is always raised.
		/// </summary>
		private void OnMessageArrived(object sender, LxiMessageArrivedEventArgs args)
		{
			lock(m_lxiEventMessageQueue)
			{
				if (m_syncReceiveWaiting)
				{
					m_lxiEventMessageQueue.Enqueue(args.LxiMessage);
				}
			}
			// The last handler may be removed on another thread meanwhile.
			LxiMessageArrivedEventHandler handler = MessageArrived;
			if (handler != null)
			{
				handler(sender, args);
			} 
		}
		#endregion
		
		#endregion // Methods

		#region Private Methods
		private DestinationConnection FindConnection(DestinationPath path)
		{
			string key = path.ToString();
			if (m_connections.ContainsKey(key))
			{
				return m_connections[key];
			}
			return null;
		}

		/// <summary>
		/// Returns the first destination in the path that is already claimed by a connection other
		/// than excludeConnection, or an empty string if there is none. Each destination may belong
		/// to only one connection.
		/// </summary>
		private string FindDuplicateEndpoint(DestinationPath path, DestinationConnection excludeConnection)
		{
			string badEndpoint = string.Empty;
			// Is any destination in the new path already in the list?
			foreach (Destination destination in path.Destinations)
			{
				if (m_endpoints.ContainsKey(destination.ToString()))
				{
					DestinationConnection connection = m_endpoints[destination.ToString()];
					if (connection != excludeConnection)
					{
						badEndpoint = destination.ToString();
						break;
					}
				}
			}

			return badEndpoint;
		}

		private DestinationConnection AddConnection(DestinationPath path)
		{
			// Is any destination in the new path already in the list?
			string badEndpoint = FindDuplicateEndpoint(path, null);
			if (badEndpoint != string.Empty)
			{
				throw new ArgumentException(string.Format(
					"The path '{0}' contains the already-open destination '{1}'",
					path.ToString(), badEndpoint));
			}

			DestinationConnection connection = new DestinationConnection(path, m_adapterAddress);
			// The connection is registered before its endpoints are added. If the path lists the
			// same destination twice, the connection and the endpoints added so far are removed
			// again before the exception below.
			m_connections.Add(path.ToString(), connection);
			foreach (Destination destination in path.Destinations)
			{
				if (m_endpoints.ContainsKey(destination.ToString()))
				{
					RemoveDestinationConnection(path);
					throw new ArgumentException(string.Format(
						"The path '{0}' has a duplicate entry of '{1}'",
						path.ToString(), destination.ToString()));
				}
				m_endpoints.Add(destination.ToString(), connection);
			}
			return connection;
		}

		/// <summary>
		/// Connections are keyed by the path's ToString text. An unknown path is added, which
		/// throws if any of its destinations already belong to another connection.
		/// </summary>
		private DestinationConnection GetOpenConnection(DestinationPath path)
		{
			DestinationConnection connection = FindConnection(path);
			if (connection == null)
			{
				connection = AddConnection(path);
			}

			if (!connection.IsOpen)
			{
				connection.OpenSendConnection();
			}

			return connection;
		}

		private void RemoveDestinationConnection(DestinationPath path)
		{
			DestinationConnection connection = FindConnection(path);

			if (connection != null)
			{
				connection.CloseSendConnection();
				m_connections.Remove(path.ToString());
				foreach (Destination destination in path.Destinations)
				{
					m_endpoints.Remove(destination.ToString());
				}
			}
		}

		private void CloseAllConnections()
		{
			// Each connection is closed before the maps are cleared. Stopping notification also
			// shuts down both listeners.
			foreach (DestinationConnection connection in m_connections.Values)
			{
				connection.CloseSendConnection();
			}
			m_connections.Clear();
			m_endpoints.Clear();

	        StopMessageNotification();
			m_lxiEventMessageQueue.Clear();
		}
		#endregion // Private Methods
	}

}
