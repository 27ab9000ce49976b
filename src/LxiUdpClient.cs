using System;
using System.Net.Sockets;
using System.Net;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// Summary description for LxiUdpClient.
	/// </summary>
	internal class LxiUdpClient : IDisposable
	{
		/// <summary>
		/// The port is bound with ReuseAddress set, so several processes can bind the same port. An
		/// empty or null adapter address binds to all interfaces; an invalid one makes
		/// IPAddress.Parse throw.
		/// </summary>
		public LxiUdpClient(int port, AddressFamily addressFamily, string adapterAddress)
		{
			// Creates an udp client with IPv4 or IPv6 address family.
			m_udpClient = new UdpClient(addressFamily);

			// Do reuse address so no conflicts arise if the TMC is simulatenously
			// running on another system, or if master composite MAS is on the network.
			m_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			m_adapterIPAddress = IPAddress.Any;
			if (adapterAddress != null && adapterAddress.Length > 0)
			{
				m_adapterIPAddress = IPAddress.Parse(adapterAddress);
			}
			IPEndPoint listenendPoint = new IPEndPoint(m_adapterIPAddress, port);
			m_udpClient.Client.Bind(listenendPoint); 
		}

		public virtual void Send(byte[] dgram, int bytes, IPEndPoint endPoint)
		{
			if (m_udpClient == null)
			{
				throw new ApplicationException("UdpClient closed.");
			}
			m_udpClient.Send(dgram, bytes, endPoint);			
		}

		public virtual byte[] Receive(ref IPEndPoint remoteEP)
		{
			if (m_udpClient == null)
			{
				throw new ApplicationException("UdpClient closed.");
			}
			byte [] buffer = m_udpClient.Receive(ref remoteEP);
			return buffer;
		}

		/// <summary>
		/// Safe to call more than once. After Close, Send, Receive and JoinMulticastGroup throw
		/// ApplicationException.
		/// </summary>
		public virtual void Close()
		{
			if (m_udpClient != null)
			{
				m_udpClient.Close();
				m_udpClient = null;
			}
		}

		public virtual void JoinMulticastGroup(IPAddress multicastAddr, IPAddress adapterAddr)
		{
			if (m_udpClient == null)
			{
				throw new ApplicationException("UdpClient closed.");
			}
			// Multicast membership is added on the given adapter address at the IP socket level.
			MulticastOption multicast = new MulticastOption(multicastAddr, adapterAddr);
			m_udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, multicast);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Close();
		}
        #endregion

		private UdpClient m_udpClient;
		private IPAddress m_adapterIPAddress;
	}
}
