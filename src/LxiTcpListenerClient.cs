#define TRACE

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using Agilent.TMFramework.Lxi.Timing;
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// Summary description for LxiTcpListenerClient.
	/// 
	/// One instance for each evenManager. Is a remote MarshalByRef client of
	/// LxiListenerServer which services all LxiEventManagers in a process.
	/// </summary>
	internal class LxiTcpListenerClient : MarshalByRefObject, ISponsor, IDisposable, ILxiTcpListenerClient, IConvertible
	{
		private enum ListeningState
		{
			Stopped,		// not listening at all
			Suspended,		// componentOnline == false
			Listening		// componentsOnline == true
		}

		#region Construction

		/// <summary>
		/// Order matters: the delegates must exist before any message can arrive, and the server
		/// proxy must exist before its lease can be read or the keep-alive timer can touch it.
		/// </summary>
		public LxiTcpListenerClient()
		{
			InitializeDelegates();

			// Create the remote LxiListenerServer object
			m_listenerPort = DestinationPath.LxiPort;
			m_listeningState = ListeningState.Stopped;
			GetLxiTcpListener();

			// Register with the lease object
			ILease lease = m_tcpListener.GetLifetimeLease();
			if (lease != null)
				lease.Register(this);

			// On the client end, setup data which allows the listenerServer to
			// timeout after this client closes.  Client just touches it 
			// periodically on a timer.  
			m_serverKeepAliveTimer = new System.Timers.Timer();
			// Every 200 ms the client resets the server's remote timeout to one second, so the
			// server sees a gap in these calls within about a second after this client goes away.
			m_serverKeepAliveTimer.Interval = 200;
			m_serverKeepAliveTimer.Enabled = true;
			m_serverKeepAliveTimer.Elapsed += new ElapsedEventHandler(m_serverKeepAliveTimer_Elapsed);
		}

		/// <summary>
		/// Runs on a thread-pool timer thread. A RemotingException means the server proxy is no
		/// longer usable, so the connection is rebuilt and the earlier listening state is restored.
		/// </summary>
		private void m_serverKeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				if (m_tcpListener != null)
					m_tcpListener.SetRemoteTimeout(new TimeSpan(0, 0, 0, 1, 0));
				// A listening client whose reconnect failed on an earlier tick tries again, unless
				// it has been disposed since.
				else if (m_listeningState == ListeningState.Listening && m_serverKeepAliveTimer.Enabled)
					throw new RemotingException("Not connected to the LxiTcpListenerServer.");
			}
			catch (RemotingException)
			{
				// Remote object has been disconnected due to a 
				// RemotingException somewhere, which probably means
				// that the tcpListenerServer process was killed and restarted,
				// and the tcpListener object we have just failed because
				// the channel got closed.  
				m_serverKeepAliveTimer.Enabled = false;
				m_tcpListener = null;

				try
				{
					// A client that was listening re-registers for callbacks; a suspended or stopped
					// client only reconnects, re-applies its port and ends up Stopped.
					if (m_listeningState == ListeningState.Listening)
					{
						// start all again
						StartListening();
					}
					else
					{
						// reset all tcpListener data too
						m_listeningState = ListeningState.Stopped;
						GetLxiTcpListener();
						Setup(m_listenerPort);
					}
				}
				catch (Exception)
				{
					// The server could not be reached again. For a listening client the next tick
					// tries again.
					m_tcpListener = null;
				}

				m_serverKeepAliveTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Returning null gives this callback object an infinite lease, so the server can keep
		/// calling it back for as long as the client lives.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Remembers the port so a reconnect or StartListening can apply it again to a fresh
		/// server.
		/// </summary>
		public void Setup(int port)
		{
			if (m_tcpListener == null)
			{
				GetLxiTcpListener();
			}

			m_listenerPort = port;
			m_tcpListener.Setup(port);
		}

		public void StartListening()
		{
			if (m_tcpListener == null)
			{
				GetLxiTcpListener();
			}
			// Created once, on the thread that first starts listening, before the server can send
			// a message. Every message is posted back through this operation's synchronization
			// context.
			if (m_asyncOp == null)
				m_asyncOp = AsyncOperationManager.CreateOperation(null);

			// Setup is sent again on every start because the server may be a new process that has
			// never seen this port.
			m_tcpListener.Setup(m_listenerPort);
			m_tcpListener.StartListening(this);
			m_listeningState = ListeningState.Listening;
		}

		/// <summary>
		/// The server keeps a suspended client's registration but sends it no messages until
		/// StartListening is called again.
		/// </summary>
		public void SuspendListening()
		{
			m_listeningState = ListeningState.Suspended;
			if (m_tcpListener != null)
				m_tcpListener.SuspendListening(this);
		}

		/// <summary>
		/// Dropping the proxy here means the next Setup or StartListening reconnects, starting the
		/// server process if necessary.
		/// </summary>
		public void StopListening()
		{
			m_listeningState = ListeningState.Stopped;
			if (m_tcpListener != null)
			{
				m_tcpListener.StopListening(this);
				m_tcpListener = null;
			}
		}

		private void Unregister()
		{
			m_serverKeepAliveTimer.Enabled = false;
			if (m_tcpListener == null)
				return;
			
			// once stop listening is called the listener is nulled, so nulls here are ok
			try
			{
				ILease lease = m_tcpListener.GetLifetimeLease();
				if (lease != null)
					lease.Unregister(this);
			}
			catch (RemotingException)
			{
			}
		}


		/// <summary>
		/// Requests a lease renewal on behalf of the client.  See remote LxiListenerServer
		/// for its lifetime management.  Must match remote objects infinite lifetime management.
		/// </summary>
		public TimeSpan Renewal(ILease lease)
		{
			if (m_tcpListener == null)
			{
				lease.Unregister(this);
				return new TimeSpan(0);
			}

			TimeSpan ts = new TimeSpan(0, 1, 0);

			m_tcpListener.SetRemoteTimeout(ts + TimeSpan.FromMilliseconds(200));
			return ts;
		}

		#endregion

		#region IDisoposable Members

		/// <summary>
		/// RemotingExceptions are ignored because the server may already be gone; in every case the
		/// proxy is cleared afterwards.
		/// </summary>
		public void Dispose()
		{
			Unregister();
			if (m_tcpListener != null)
			{
				try
				{
					m_tcpListener.StopListening(this);

					if (m_clientChannel != null)
					{
						m_clientChannel.StopListening(null);
						ChannelServices.UnregisterChannel(m_clientChannel);
						m_clientChannel = null;
					}
				}
				catch (RemotingException)
				{
				}
				finally
				{
					m_tcpListener = null;
				}
			}
			m_asyncOp = null;
		}
		#endregion

		protected virtual void InitializeDelegates()
		{
			MainThreadReceiveCompletedDelegate = new SendOrPostCallback(MainThreadReceiveCompleted);
		}

		/// <summary>
		/// The add and remove accessors are synchronized so that handlers can be changed from any
		/// thread.
		/// </summary>
		public event LxiMessageArrivedEventHandler MessageArrived
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_messageArrived += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_messageArrived -= value;
			}
		}

		/// <remarks>
		/// AsyncOperation.Post means this is executing on the AsyncOperation's
		/// SynchronizationContext, which in this case is just ThreadPool. Race condition
		/// between the posts and the last one to finish.  There can be multiple Posts in the
		/// queue at any given time but only one active thread executing the 
		/// HandlerArrived event handler.
		/// </remarks>
		public object LxiMessageArrived(object sender, LxiMessageArrivedEventArgs args)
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
				Trace.WriteLine(seq + "LxiTcpListenerClient.LxiEventReceived: " + args.ReceivedTimeStamp.ToLocalTimeString() + " at " + nowTime.ToLocalTimeString());
			}

			// Queue the args and post the receiveCompleted to the
			// AsyncOperation's context.
			lock (m_queueMsgArrivedArgs)
			{
				m_queueMsgArrivedArgs.Enqueue(args);
			}
			// Throws if StartListening has never run, because m_asyncOp is still null.
			m_asyncOp.Post(MainThreadReceiveCompletedDelegate, null);

			return null;
		}

		/// <summary>
		/// One post may drain several messages and a later post may find the queue empty. Messages
		/// keep arrival order, and the lock is released before handlers run so that arrivals are
		/// not blocked.
		/// </summary>
		private void MainThreadReceiveCompleted(object operationState)
		{
			// The receive has logically completed at this point.
			// Drain the queue and raise the event for each message.
			LxiMessageArrivedEventArgs args = null;
			// One drain at a time, so handlers run one after another and in arrival order.
			lock (m_syncLock)
			do
			{
				lock (m_queueMsgArrivedArgs)
				{
					args = null;
					if (m_queueMsgArrivedArgs.Count > 0)
					{
						args = m_queueMsgArrivedArgs.Dequeue();
					}
				}

				// Queued entries with a null message are dropped without raising the event.
				if (args != null && args.LxiMessage != null)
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
						Trace.WriteLine(seq + "LxiTcpListenerClient.MainThreadReceiveCompleted: " + args.ReceivedTimeStamp.ToLocalTimeString() + " at " + nowTime.ToLocalTimeString());
					}

					// A handler may be removed on another thread meanwhile.
					LxiMessageArrivedEventHandler handler = m_messageArrived;
					if (handler != null)
						handler(this, args);
				}
			} while (args != null);

		}

		/// <summary>
		/// Starts the server process if no process by that name is running, waits up to 2000 ms in
		/// 100 ms steps for it to appear, then retries connecting for up to another 2000 ms. Each
		/// failure is reported as an ApplicationException.
		/// </summary>
		private void GetLxiTcpListener()
		{
			// Only create the tcplistener service if it does not already exist
			// on the system.
			int elapsedTime = 0;
			int timeout = 2000;
			System.Diagnostics.Process[] processes = Process.GetProcessesByName(c_serverName);
			// If the server is already running, no process is started and no path is looked up.
			if (processes == null || processes.Length == 0)
			{
				string processName = GetTcpServerFilePath();
				if (processName == string.Empty)
				{
					throw new ApplicationException("Unable to find AgilentLxiTcpEventServer");
				}

				Process p = new Process();
				if (!LxiTcpListener.TraceReceive) 
				{
					p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				}
				p.StartInfo.FileName = processName;
				p.Start();
				p.Dispose();
				do
				{
					processes = Process.GetProcessesByName(c_serverName);
					if (processes != null && processes.Length > 0)
					{
						break;
					}
					Thread.Sleep(100);
					elapsedTime += 100;
				}while (elapsedTime < timeout);

				if (elapsedTime >= timeout)
				{
					throw new ApplicationException(String.Format("{0} did not start within {1} ms.", c_serverName, elapsedTime));
				}
			}

			// Setup the Ipc connection
			try
			{
				GetIpcConnection();
			}
			catch (Exception e)
			{
				throw new ApplicationException("Ipc connection error", e);
			}

			// Register a reference to the object and connect.
			Exception connectionEx = null;
			elapsedTime = 0;
			do
			{
				m_tcpListener = (ILxiTcpListenerServer)Activator.GetObject(
					typeof(ILxiTcpListenerServer),
					string.Format("ipc://{0}/{1}", LxiTcpListenerServer.IpcChannel, LxiTcpListenerServer.IpcUriName));

				try
				{
					// The proxy is created without contacting the server, so this call is what
					// actually proves the remote object is reachable.
					m_tcpListener.GetLifetimeLease();
				}
				catch (Exception e)
				{
					connectionEx = e;
					Thread.Sleep(100);
					elapsedTime += 100;
					continue;
				}
				break;
			}while (elapsedTime < timeout);

			if (elapsedTime >= timeout)
			{
				if (connectionEx != null)
				{
					throw new ApplicationException("Unable to connect to remote LxiTcpListener", connectionEx);
				}
				else
				{
					throw new ApplicationException(String.Format("Unable to connect to remote LxiTcpListener within {0} ms", timeout));
				}
			}
		}
	
		/// <returns>The full path to the timing server file</returns>
		private string GetTcpServerFilePath()
		{
			// First check the assembly directory
			string dirName = Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath);

			string assemblyPath = dirName + "\\" + c_serverName + ".exe";	

			if (File.Exists(assemblyPath))
			{
				return assemblyPath;
			}
				
				// Next check the registry.  IO Library or Agilent IO Libraries can be installed
				const string registryKeyName = @"SOFTWARE\Agilent\IO Libraries\CurrentVersion";
				const string variableName = "BaseDir";
				dirName = string.Empty;
				RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryKeyName);
				if (registryKey != null)
				{
					dirName = (string)registryKey.GetValue(variableName);
					registryKey.Close();
				}

				// A missing BaseDir value leaves dirName null.
				if (!string.IsNullOrEmpty(dirName))
				{
					assemblyPath = dirName + @"\bin\" + c_serverName + ".exe";

					if (File.Exists(assemblyPath))
					{
						return assemblyPath;
					}
				}

			// Finally just check the current directory for the executable.
			assemblyPath = c_serverName + ".exe";
			if (File.Exists(assemblyPath))
			{
				return assemblyPath;
			}

			return string.Empty;
		}

		/// <summary>
		/// Creates the client-side IPC channel. The server needs it to call this client back.
		/// </summary>
		private void GetIpcConnection()
		{
			// If we have a previous channel, unregister it
			if (m_clientChannel != null)
			{
				try
				{
					ChannelServices.UnregisterChannel(m_clientChannel);
				}
				catch (RemotingException e)
				{
					if (e.Message.IndexOf("not registered") < 0)
						throw;
				}
				m_clientChannel = null;
			}

			BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
			BinaryServerFormatterSinkProvider serverProvider =  new BinaryServerFormatterSinkProvider();
			// Full type filtering lets the server pass back this client's proxy and the event
			// arguments during callbacks.
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

			IDictionary bagOfProperties = new Hashtable();
			bagOfProperties["name"] = LxiTcpListenerServer.IpcChannel;
			// The port name includes the process ID so clients in different processes do not
			// collide on one pipe name.
			bagOfProperties["portName"] = "ipc" + Process.GetCurrentProcess().Id.ToString();
			bagOfProperties["exclusiveAddressUse"] = false;
			// Only the account this process runs under may connect to the callback channel.
			using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				bagOfProperties["authorizedGroup"] = identity.Name;
			}

			// This creates channel and will register it.  If it was already in the channel list,
			// exception is thrown.  We can see if an existing one exists using
			// ChannelServices.RegisteredChannels.
			m_clientChannel = new IpcChannel(bagOfProperties, clientProvider, serverProvider);
			try
			{
				// Setup as non-secure.  Because this will be registered globally,
				// could cause problems if we want to build other remote classes/objects that have
				// own propertry to type filtering.  With object lifetime management, this could be
				// important to clean up after ourselves.
				ChannelServices.RegisterChannel(m_clientChannel, false);
			}
			catch (RemotingException e)
			{
				// A channel that is already registered in this AppDomain is reused; any other
				// registration failure is rethrown.
				if (e.Message.IndexOf("already registered") < 0)
				{
					throw new ApplicationException("Ipc channel failed to register", e);
				}
			}
			catch(Exception e)
			{
				throw new ApplicationException("Ipc channel failed to register", e);
			}
		}

		#region IConvertible Members

		TypeCode IConvertible.GetTypeCode()
		{
			return TypeCode.Object;
		}

		bool IConvertible.ToBoolean(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		byte IConvertible.ToByte(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		char IConvertible.ToChar(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		DateTime IConvertible.ToDateTime(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		decimal IConvertible.ToDecimal(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		double IConvertible.ToDouble(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		short IConvertible.ToInt16(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		int IConvertible.ToInt32(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		long IConvertible.ToInt64(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		sbyte IConvertible.ToSByte(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		float IConvertible.ToSingle(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		/// <remarks>
		/// ToString() is called when client proxy is passed by value to a remote
		/// method. ToString here is supposed to return the object path of the client.
		/// </remarks>
		string IConvertible.ToString(IFormatProvider provider)
		{
			return this.ToString();
		}

		/// <summary>
		/// Conversion to the callback interface returns this object itself; every other conversion
		/// throws.
		/// </summary>
		object IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType == typeof(ILxiTcpListenerClient))
			{
				return this;
			}

			throw new InvalidCastException("The method or operation is not implemented.");
		}

		ushort IConvertible.ToUInt16(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		uint IConvertible.ToUInt32(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		ulong IConvertible.ToUInt64(IFormatProvider provider)
		{
			throw new InvalidCastException("The method or operation is not implemented.");
		}

		#endregion

		private AsyncOperation m_asyncOp;
		private Queue<LxiMessageArrivedEventArgs> m_queueMsgArrivedArgs = new Queue<LxiMessageArrivedEventArgs>();
		private object m_syncLock = new object();

		private int m_listenerPort;
		private ListeningState m_listeningState;
		private const string c_serverName = "AgilentLxiTcpEventServer";

		private ILxiTcpListenerServer m_tcpListener;
		private System.Timers.Timer m_serverKeepAliveTimer;
		private IpcChannel m_clientChannel;

		private SendOrPostCallback MainThreadReceiveCompletedDelegate;
		/// <summary>
		/// Delegate list behind the MessageArrived event.
		/// </summary>
		private LxiMessageArrivedEventHandler m_messageArrived;	// backing store for the MessageArrived event

	}
}
