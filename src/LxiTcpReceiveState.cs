/*
 * Bundles what one TCP connection's receive needs into one mutable holder: the client, a
 * packet-sized buffer, the count of bytes read into it, the arrival timestamp and remote endpoint,
 * a pending-read flag and an AsyncOperation. Only the client is fixed at construction. Every other
 * field starts at its default (null, zero or false) until a caller sets it through its property.
 */
using System;

using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using System.Timers;
using Agilent.TMFramework.Lxi.Timing;
using Microsoft.Win32;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// Summary description for LxiTcpReceiveState.
	/// </summary>
	internal class LxiTcpReceiveState
	{
		/// <summary>
		/// The client is stored as given, and a null argument is not rejected here.
		/// </summary>
		public LxiTcpReceiveState(TcpClient client)
		{
			m_tcpClient = client;
		}

		public TcpClient TcpClient
		{
			get { return m_tcpClient; }
		}

		public byte[] Buffer
		{
			get { return m_buffer; }
			set { m_buffer = value; }
		}

		/// <summary>
		/// Counts bytes in the current Buffer, so it only has meaning for the buffer the read
		/// filled.
		/// </summary>
		public int BytesRead
		{
			get { return m_bytesRead; }
			set { m_bytesRead = value; }
		}

		public LxiEventTime Timestamp
		{
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}

		public EndPoint Endpoint
		{
			get { return m_endpoint; }
			set { m_endpoint = value; }
		}

		public bool ReadPending
		{
			get { return m_readPending; }
			set { m_readPending = value; }
		}

		public AsyncOperation AsyncOp
		{
			get { return m_asynchOp; }
			set { m_asynchOp = value; }
		}


		private TcpClient m_tcpClient;
		/// <summary>
		/// Each state owns a buffer of at least 1472 bytes, and a single read never returns more
		/// than 1472 bytes.
		/// </summary>
		private byte[] m_buffer = new byte[LxiTcpListener.DefaultMaxLxiPacketSize];
		private int m_bytesRead;
		private LxiEventTime m_timestamp;
		private EndPoint m_endpoint;
		private bool m_readPending;
		private AsyncOperation m_asynchOp;
	}
}
