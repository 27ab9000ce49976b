using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;

namespace Agilent.TMFramework.Lxi.Event
{
    /// <summary>
    /// Sends LAN events to every destination of one path: one TCP socket per unicast destination,
    /// keyed by "address:port", plus at most one UDP client for the multicast group.
    /// </summary>
    internal class DestinationConnection:IDisposable
    {
        private DestinationPath m_destinationPath;
        private SortedList<string, Socket> m_sockets = new SortedList<string, Socket>();
        private String m_adapterAddress;
        private LxiUdpClient m_udpClient;
        private IPEndPoint m_udpGroupEndPoint;
        /// <summary>
        /// Next sequence ID per domain. It is cleared on close, so numbering restarts at 0 after a
        /// reopen.
        /// </summary>
        private SortedList<int, int> m_sequenceIds = new SortedList<int, int>();
        private bool m_isOpen = false;

        internal DestinationConnection(DestinationPath destinationPath, String adapterAddress)
        {         
            m_destinationPath = destinationPath;
            m_adapterAddress = adapterAddress;
        }

        public void Dispose()
        {
            CloseSendConnection();
        }

        internal DestinationPath DestinationPath
        {
            get
            {
                return m_destinationPath;
            }
            set
            {
                // If previous destination path was null or if new path in different than previous one, need to open (or re-open) connection
                if (value == null)
                {
                    // A null path closes every socket and the UDP client, and the connection
                    // counts as closed.
                    m_destinationPath = value;
                    CloseSendConnection();
                }
                else
                {
                    // Paths are compared by their normalised Path text, which includes every port.
                    // The same destinations in the same order keep their open sockets untouched.
                    if (m_destinationPath == null || m_destinationPath.Path != value.Path)
                    {
                        ChangeDestinationPath(value);
                    }
                }
            }
        }

        /// <summary>
        /// While open, new sockets are connected before old ones are dropped, so a destination in
        /// both paths keeps its socket. If a connect throws, the old path stays in place and
        /// sockets added so far remain in m_sockets.
        /// </summary>
        private void ChangeDestinationPath(DestinationPath newPath)
        {
            // If the connection has not yet been opened, then just update
            // the destination path for future use.
            if (!this.IsOpen)
            {
                m_destinationPath = newPath;
                return;
            }

            // New sockets will be added as new destinations are found,
            //   and sockets will be removed if they are not needed.
            if (m_udpClient != null)
            {
                // The UDP client is recreated only if the new path names ALL or the multicast
                // address. A path without either sends nothing over UDP.
                m_udpClient.Close();
                m_udpClient = null;
            }

            // Add new sockets
            foreach (Destination destination in newPath.Destinations)
            {
                // If destination is for using UDP then the socket is defined by the UdpGroupName
                if ((destination.Address.ToUpper() == DestinationPath.AllAddress.ToUpper())
                    || (destination.Address == DestinationPath.LxiUdpAddress))
                {
                    if (m_udpClient == null)
                    {
                        OpenUdpConnection(destination);
                    }
                    else
                    {
                        m_udpClient.Close();
                        m_udpClient = null;
                        OpenUdpConnection(destination);
                    }

                    continue;
                }

                // Same "address:port" key as the removal loop below. A destination listed twice
                // shares one socket.
                if (!m_sockets.ContainsKey(destination.ToString()))
                {
                    m_sockets.Add(destination.ToString(), ConnectSocket(destination.Address, destination.Port ));
                }
            }

            // Remove old sockets
            foreach (Destination destination in m_destinationPath.Destinations)
            {
                bool found = false;
                foreach (Destination newDestination in newPath.Destinations)
                {
                    if (destination.ToString() == newDestination.ToString())
                    {
                        found = true;
                        break;
                    }
                }

                if ((!found) && (m_sockets.ContainsKey(destination.ToString())))
                {
                    m_sockets[destination.ToString()].Close();
                    m_sockets.Remove(destination.ToString());
                }
            }
            m_destinationPath = newPath;
        }

        #region Methods Used for Sending LAN Events

        internal bool IsOpen { get { return m_isOpen; } }

        internal void OpenSendConnection()
        {
            foreach (Destination destination in m_destinationPath.Destinations)
            {
                // If destination is for using UDP then the socket is defined by the UdpGroupName
                if ((destination.Address.ToUpper() == DestinationPath.AllAddress.ToUpper())
                    || (destination.Address == DestinationPath.LxiUdpAddress))
                {
                    OpenUdpConnection(destination);
                    continue;
                }

                // Sockets from an open that failed part way stay, and a destination listed twice
                // gets one socket.
                if (!m_sockets.ContainsKey(destination.ToString()))
                {
                    m_sockets.Add(destination.ToString(), ConnectSocket(destination.Address, destination.Port ));
                }
            }
            // Set only after every destination connected. A throw from ConnectSocket leaves the
            // connection marked closed, so the next send retries the open.
            m_isOpen = true;
        }

        /// <summary>
        /// Both ALL and the multicast address send to the LXI multicast group. Only the port comes
        /// from the destination.
        /// </summary>
        private void OpenUdpConnection(Destination destination)
        {
            // A path with both ALL and the multicast address keeps only the last client.
            if (m_udpClient != null)
            {
                m_udpClient.Close();
            }
            m_udpClient = new LxiUdpClient(0, AddressFamily.InterNetwork, m_adapterAddress);

            // Prepare a multicast group from the LXI multicast address and the destination port
            // Source: http://www.w3.org/Submission/2006/SUBM-MulticastDNS-20060330/
            IPAddress ipMulticastAddr = IPAddress.Parse(DestinationPath.LxiUdpAddress);

            // Prepare a new multicast group to "join"
            m_udpGroupEndPoint = new IPEndPoint(ipMulticastAddr, destination.Port);
        }

        // Close connection to VXI-11 instruments
        internal void CloseSendConnection()
        {
            foreach (Socket s in m_sockets.Values)
            {
                s.Close();
            }
            m_sockets.Clear();

            if (m_udpClient != null)
            {
                m_udpClient.Close();
                m_udpClient = null;
            }
            // Numbering for every domain restarts at 0 after a reopen.
            m_sequenceIds.Clear();
            m_isOpen = false;
        }

        // Send an event
        internal void SendEvent(String eventID, int domain)
        {
            LxiEventMessage message = new LxiEventMessage();
            message.Domain = domain;
            message.EventID = eventID;
            message.Sequence = GetNextLxiSequenceId(domain);
            SendEvent(message);
        }

        /// <summary>
        /// The packet is built before any connection is opened, so a message that cannot be
        /// serialised opens nothing. UDP goes first, then TCP. The first failing send throws and
        /// skips the remaining sockets.
        /// </summary>
        internal void SendEvent(LxiEventMessage message)
        {
            // ENSURE CONNECTION IS OPEN
            byte[] packet = message.GetPacketBytes();

            if (!m_isOpen)
            {
                // The first send opens the connection on demand.
                OpenSendConnection();
            }

            // Send out UDP
            if (m_udpClient != null)
            {
                try
                {
                    m_udpClient.Send(packet, packet.Length, m_udpGroupEndPoint);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Error sending LXI event via UDP.", ex);
                }
            }

            // Send out to TCP sockets
            foreach(Socket s in m_sockets.Values)
            {
                try
                {
                    s.Send(packet, packet.Length, SocketFlags.None);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(String.Format("Error sending LXI event to {0}.", s.RemoteEndPoint.ToString()), ex);
                }
            }
        }

        /// <summary>
        /// The stored value is the next ID to hand out. Example for a new domain 3: calls return 0,
        /// 1, 2, and the stored value becomes 3.
        /// </summary>
        internal int GetNextLxiSequenceId(int domain)
        {
            if (m_sequenceIds.ContainsKey(domain))
            {
                int lxiSequenceID = m_sequenceIds[domain];
                m_sequenceIds[domain]++;
                return lxiSequenceID;
            }
            else
            {
                m_sequenceIds.Add(domain, 1);
                return 0;
            }
        }

        #endregion

        // Open a static LXI VXI-11 connection to an instrument
        private Socket ConnectSocket( String server, int port )
        {
            // based on MSDN documentation for this version of Socket constructor
            Exception lastException = null;
            Socket s = null;

            //Get host related information.
            IPHostEntry hostEntry = null;

            // Get DNS host information.
            hostEntry = Dns.GetHostEntry( server );

            // Try each address for the server.
            foreach( IPAddress address in hostEntry.AddressList )
            {
                // Addresses are tried in DNS order and the first one that connects is kept. Every
                // socket that failed is closed before the next attempt.
                IPEndPoint endPoint = new IPEndPoint( address, port );
                Socket tempSocket = new Socket( endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // Try to connect to the server.
                try
                {
                    tempSocket.Connect( endPoint );
                    // Event packets are small, so Nagle batching is turned off to send each one at
                    // once.
                    tempSocket.NoDelay = true;
                }
                catch( Exception ex )
                {
                    lastException = ex;
                }

                // Check if we have a connection.
                if( tempSocket.Connected)
                {
                    s = tempSocket;
                    break;
                }
                tempSocket.Close();
            }

            // Check whether we got a valid socket.
            if( s == null )
            {
                // The inner exception is the last connect error. It is null when DNS returned no
                // addresses.
                throw new ArgumentException
                   ( String.Format("Could not connect to '{0}', port {1}.\r\nIs there an active receiver?",
                                   server, port.ToString()),
                     lastException);
            }

            return( s );
        }
    }
}
