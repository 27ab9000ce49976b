using System;
using System.Runtime.Remoting.Lifetime;

namespace Agilent.TMFramework.Lxi.Event
{
    /// <summary>
	/// Remote object interface to LxiTcpListenerServer instance.  There will be only
	/// one instance of this per process (singleton), managed by a LxiTcpListenerClient.
	/// </summary>
	interface ILxiTcpListenerServer
	{
		/// <summary>
		/// Sets the timeout for the remote client.
		/// </summary>
		/// <param name="timeout">Clients will keep pinging this to keep alive.</param>
		void SetRemoteTimeout(TimeSpan timeout);

		/// <summary>
		/// Sets the port the shared listener uses; it applies to all clients of that server.
		/// </summary>
		void Setup(int port);

		/// <summary>
		/// Registers the client for callbacks and starts the listener if it is not running.
		/// </summary>
		void StartListening(ILxiTcpListenerClient client);

		void SuspendListening(ILxiTcpListenerClient client);

		/// <summary>
		/// The listener stops once the last listening or suspended client is removed.
		/// </summary>
		void StopListening(ILxiTcpListenerClient client);

		/// <summary>
		/// This must be called from within derived class since it is
		/// a MarshalbyRefObject.
		/// </summary>
		/// <returns>The ILease implementation the caller is required to register.</returns>
		ILease GetLifetimeLease();
    }
}
