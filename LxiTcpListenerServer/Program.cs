using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// The shared TCP event server process. It publishes one LxiTcpListenerServer over IPC for the
	/// LxiTcpListenerClient of every LxiEventManager, and ends once no client keeps it alive.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
			// The client's callback proxy and the event arguments must pass.
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

			IDictionary bagOfProperties = new Hashtable();
			bagOfProperties["portName"] = LxiTcpListenerServer.IpcChannel;
			IpcChannel channel = new IpcChannel(bagOfProperties, new BinaryClientFormatterSinkProvider(), serverProvider);
			ChannelServices.RegisterChannel(channel, false);

			LxiTcpListenerServer server = new LxiTcpListenerServer();
			RemotingServices.Marshal(server, LxiTcpListenerServer.IpcUriName);

			// Each client sets the remote timeout every 200 ms; once it is spent, no client is left.
			TimeSpan interval = TimeSpan.FromMilliseconds(200);
			while (server.DecrementRemoteTimeout(interval) > TimeSpan.Zero)
			{
				Thread.Sleep(interval);
			}

			server.ShutdownServer();
			ChannelServices.UnregisterChannel(channel);
		}
	}
}
