/*
 * Checks LxiEventManager sending over TCP to TcpListener receivers on loopback, and by UDP
 * multicast to a joined group. Each receiver listens on a port the system picks, and PathTo turns
 * that port into a one-entry DestinationPath. ReadEvent reads exactly one default-size packet from
 * the stream before parsing, so each call yields the next event on that connection. The tests
 * cover sequence numbers per path and domain, moving or closing an open send connection, and
 * failed sends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Agilent.TMFramework.Lxi.Event;
using Xunit;

namespace Agilent.TMFramework.Lxi.Event.Tests
{
    public class SendTests
    {
        static TcpListener StartReceiver()
        {
            // Port 0 lets the system choose a free port, which is read back through LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        static DestinationPath PathTo(TcpListener listener)
        {
            return new DestinationPath("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        }

        static LxiEventMessage ReadEvent(TcpClient client)
        {
            client.ReceiveTimeout = 5000;
            byte[] buffer = new byte[LxiEventMessage.DefaultPacketSize];
            int read = 0;
            // A TCP read may return fewer bytes than asked for, so reading loops until the whole
            // packet is in the buffer.
            while (read < buffer.Length)
            {
                read += client.GetStream().Read(buffer, read, buffer.Length - read);
            }
            return PacketTests.Parse(buffer);
        }

        [Fact]
        public void SendEventOverTcpCountsSequencePerPathAndDomain()
        {
            TcpListener listener = StartReceiver();
            using (LxiEventManager manager = new LxiEventManager())
            {
                DestinationPath path = PathTo(listener);
                // Both sends happen before AcceptTcpClient; the connection is taken from the
                // listener's backlog afterwards.
                manager.SendEvent("LAN5", path, 9);
                manager.SendEvent("LAN5", path, 9);
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    LxiEventMessage first = ReadEvent(client);
                    Assert.Equal("LAN5", first.EventID);
                    Assert.Equal(9, first.Domain);
                    // Sequence starts at 0 for a new path and domain and goes up by one with each
                    // send.
                    Assert.Equal(0, first.Sequence);
                    Assert.Equal(1, ReadEvent(client).Sequence);
                }
                // After two sends in domain 9 the next number is 2, while domain 1 on the same
                // path has not been used and stays at 0.
                Assert.Equal(2, manager.GetNextLxiSequenceId(path, 9));
                Assert.Equal(0, manager.GetNextLxiSequenceId(path, 1));
            }
            listener.Stop();
        }

        [Fact]
        public void OpenChangeAndCloseSendConnection()
        {
            TcpListener first = StartReceiver(), second = StartReceiver();
            using (LxiEventManager manager = new LxiEventManager())
            {
                DestinationPath oldPath = PathTo(first), newPath = PathTo(second);
                manager.OpenSendConnection(oldPath);
                // Accepting here keeps the old connection open on this side, so its closing can be
                // seen below.
                TcpClient oldClient = first.AcceptTcpClient();

                manager.ChangeSendConnection(oldPath, newPath);
                manager.SendEvent("LAN2", newPath);
                using (TcpClient client = second.AcceptTcpClient())
                {
                    Assert.Equal("LAN2", ReadEvent(client).EventID);
                }
                // The old destination was dropped by the change.
                oldClient.ReceiveTimeout = 5000;
                // A Read that returns 0 means the manager closed its side of the old connection.
                Assert.Equal(0, oldClient.GetStream().Read(new byte[1], 0, 1));

                // A destination can't belong to two connections until its own is closed.
                DestinationPath both = new DestinationPath(newPath.Path + ", " + oldPath.Path);
                // newPath already belongs to the open connection, so a path that contains it is
                // refused until that connection is closed.
                Assert.Throws<ArgumentException>(() => manager.OpenSendConnection(both));
                manager.CloseSendConnection(newPath);
                manager.OpenSendConnection(both);
            }
            first.Stop();
            second.Stop();
        }

        [Fact]
        public void SendWithNoReceiverFails()
        {
            TcpListener listener = StartReceiver();
            DestinationPath path = PathTo(listener);
            // Stopping the listener leaves the port with no receiver, so connecting fails and
            // SendEvent throws ArgumentException.
            listener.Stop();
            using (LxiEventManager manager = new LxiEventManager())
            {
                ArgumentException ex = Assert.Throws<ArgumentException>(() => manager.SendEvent("LAN0", path));
                Assert.Contains("Is there an active receiver?", ex.Message);
            }
        }

        [Fact]
        public void SendRetriedAfterALaterDestinationFailedReachesEachOne()
        {
            TcpListener first = StartReceiver(), second = StartReceiver();
            DestinationPath path = new DestinationPath(PathTo(first).Path + ", " + PathTo(second).Path);
            IPEndPoint secondEndPoint = (IPEndPoint)second.LocalEndpoint;
            second.Stop();
            using (LxiEventManager manager = new LxiEventManager())
            {
                // The first destination is reachable and the second is not, so the send throws.
                // The second listener then reopens on the same endpoint.
                Assert.Throws<ArgumentException>(() => manager.SendEvent("LAN1", path));
                second = new TcpListener(secondEndPoint);
                second.Start();
                // The retry must reach both destinations, including the first one that the failed
                // send had already reached.
                manager.SendEvent("LAN2", path);
                using (TcpClient firstClient = first.AcceptTcpClient(), secondClient = second.AcceptTcpClient())
                {
                    Assert.Equal("LAN2", ReadEvent(firstClient).EventID);
                    Assert.Equal("LAN2", ReadEvent(secondClient).EventID);
                }
            }
            first.Stop();
            second.Stop();
        }

        [Fact]
        public void SendEventByUdpMulticastReachesTheGroup()
        {
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            using (LxiEventManager manager = new LxiEventManager())
            {
                // Joining the group address lets this socket receive datagrams sent to ALL on its
                // port.
                receiver.JoinMulticastGroup(IPAddress.Parse(DestinationPath.LxiUdpAddress));
                receiver.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;

                manager.SendEvent(PacketTests.NewMessage("LAN6", 4), new DestinationPath("ALL:" + port));

                IPEndPoint source = null;
                LxiEventMessage received = PacketTests.Parse(receiver.Receive(ref source));
                Assert.Equal("LAN6", received.EventID);
                Assert.Equal(4, received.Domain);
            }
        }
    }
}
