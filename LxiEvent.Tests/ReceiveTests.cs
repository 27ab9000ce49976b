/*
 * Exercises LxiEventManager receiving over TCP and UDP on port 5055, with m_sender as a second
 * manager that sends either to the local TCP address or to ALL over UDP. Each listening manager
 * adds its MessageArrived args to m_arrived. NextArrived takes them with a three-second limit and
 * returns null when none came. Tests wait for the server's TCP port before sending, and Dispose
 * waits for the server process to end, so each test starts without a server. Raw TcpClient and
 * UdpClient sockets act as instruments that send split, burst or malformed bytes.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Agilent.TMFramework.Lxi.Event;
using Xunit;

// Only one LxiEventManager per process can listen at a time, and all share one server process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.TMFramework.Lxi.Event.Tests
{
    public class ReceiveTests : IDisposable
    {
        /// <summary>
        /// One port serves both TCP and UDP; TcpPortOpen probes it to tell whether the server is
        /// listening yet.
        /// </summary>
        const int c_port = 5055;
        readonly DestinationPath m_tcpPath = new DestinationPath("127.0.0.1:" + c_port);
        readonly DestinationPath m_udpPath = new DestinationPath("ALL:" + c_port);
        readonly LxiEventManager m_sender = new LxiEventManager();
        /// <summary>
        /// A thread-safe queue, filled by MessageArrived handlers on other threads and drained by
        /// NextArrived on the test thread.
        /// </summary>
        readonly BlockingCollection<LxiMessageArrivedEventArgs> m_arrived = new BlockingCollection<LxiMessageArrivedEventArgs>();

        internal static Process[] ServerProcesses()
        {
            return Process.GetProcessesByName("AgilentLxiTcpEventServer");
        }

        /// <summary>
        /// Waits up to five seconds for done, calling idle (if any) between the tries.
        /// </summary>
        internal static bool WaitUntil(Func<bool> done, Action idle = null)
        {
            // Polls every 100 ms for up to 5000 ms, then checks once more, so a condition met
            // during the last sleep still counts.
            for (int waited = 0; waited < 5000 && !done(); waited += 100)
            {
                if (idle != null)
                    idle();
                Thread.Sleep(100);
            }
            return done();
        }

        /// <summary>
        /// Waits for the server process to end by itself once its last client is gone.
        /// </summary>
        internal static bool WaitForServerExit()
        {
            return WaitUntil(() => ServerProcesses().Length == 0);
        }

        static bool TcpPortOpen()
        {
            // A connection that succeeds is closed at once; a refused one throws SocketException,
            // which means nothing is listening yet.
            try
            {
                new TcpClient("127.0.0.1", c_port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            m_sender.Dispose();
            WaitForServerExit();
        }

        /// <summary>
        /// The listeners' AsyncOperations are never completed, and xunit's own context waits for
        /// them; a plain context (the thread pool) is what a program without a UI has.
        /// </summary>
        static void UseThreadPoolContext()
        {
            SynchronizationContext.SetSynchronizationContext(null);
        }

        LxiEventManager StartListening()
        {
            UseThreadPoolContext();
            LxiEventManager manager = new LxiEventManager();
            manager.MessageArrived += (sender, args) => m_arrived.Add(args);
            manager.StartMessageNotification(c_port);
            // The server opens its TCP port on a worker thread, just after the call returns.
            WaitUntil(TcpPortOpen);
            return manager;
        }

        LxiMessageArrivedEventArgs NextArrived()
        {
            LxiMessageArrivedEventArgs args;
            // Returns null on timeout, which the tests use to show that nothing arrived.
            m_arrived.TryTake(out args, 3000);
            return args;
        }

        /// <summary>
        /// Sends from a new thread after 500 ms, so the caller can already be blocked in
        /// ReceiveEvent. Each id is written as "EventId/Domain", so "LAN7/3" sends LAN7 in domain
        /// 3.
        /// </summary>
        void SendLater(params string[] eventIds)
        {
            new Thread(() =>
            {
                Thread.Sleep(500);
                foreach (string id in eventIds)
                {
                    string[] idAndDomain = id.Split('/');
                    m_sender.SendEvent(idAndDomain[0], m_udpPath, int.Parse(idAndDomain[1]));
                }
            }).Start();
        }

        [Fact]
        public void MessageArrivedOverTcpAndUdpUntilSuspendedOrStopped()
        {
            using (LxiEventManager manager = StartListening())
            {
                m_sender.SendEvent("LAN1", m_tcpPath);
                LxiMessageArrivedEventArgs args = NextArrived();
                Assert.Equal("LAN1", args.LxiMessage.EventID);
                Assert.False(args.ReceivedViaUdp);
                Assert.NotNull(args.RemoteEndPoint);
                Assert.NotNull(args.ReceivedTimeStamp);

                m_sender.SendEvent("LAN2", m_udpPath);
                args = NextArrived();
                Assert.Equal("LAN2", args.LxiMessage.EventID);
                Assert.True(args.ReceivedViaUdp);

                // While notification is suspended, neither the TCP send nor the UDP send produces
                // an arrival within NextArrived's three seconds.
                manager.SuspendMessageNotification();
                m_sender.SendEvent("LAN3", m_tcpPath);
                m_sender.SendEvent("LAN3", m_udpPath);
                Assert.Null(NextArrived());

                // Calling StartMessageNotification again resumes delivery after a suspend.
                manager.StartMessageNotification(c_port);
                m_sender.SendEvent("LAN4", m_tcpPath);
                Assert.Equal("LAN4", NextArrived().LxiMessage.EventID);

                manager.StopMessageNotification();
                m_sender.SendEvent("LAN5", m_udpPath);
                Assert.Null(NextArrived());
            }
        }

        static TcpClient ConnectInstrument()
        {
            TcpClient instrument = new TcpClient("127.0.0.1", c_port);
            instrument.NoDelay = true;
            return instrument;
        }

        static void Write(TcpClient instrument, byte[] bytes, int offset, int count)
        {
            instrument.GetStream().Write(bytes, offset, count);
        }

        [Fact]
        public void TcpPacketsSplitByTheStreamArriveWhole()
        {
            using (LxiEventManager manager = StartListening())
            using (TcpClient instrument = ConnectInstrument())
            {
                byte[] packet = PacketTests.NewMessage("LAN1", 0).GetPacketBytes();
                // The first ten bytes go alone and the rest follow 200 ms later, so the server has
                // to join two reads into one packet.
                Write(instrument, packet, 0, 10);
                Thread.Sleep(200);
                Write(instrument, packet, 10, packet.Length - 10);
                Assert.Equal("LAN1", NextArrived().LxiMessage.EventID);

                // A burst longer than one read of 1472 bytes.
                byte[] burst = new byte[packet.Length * 40];
                for (int i = 0; i < 40; i++)
                    Buffer.BlockCopy(packet, 0, burst, i * packet.Length, packet.Length);
                Write(instrument, burst, 0, burst.Length);
                // Each of the 40 copies must come out as its own message, even though reads cut
                // the stream in the middle of packets.
                for (int i = 0; i < 40; i++)
                    Assert.Equal("LAN1", NextArrived().LxiMessage.EventID);
            }
        }

        [Fact]
        public void AnInstrumentResettingItsConnectionLeavesTheOthersRead()
        {
            using (LxiEventManager manager = StartListening())
            using (TcpClient instrument = ConnectInstrument())
            {
                // Closing with a zero linger time resets the connection while the server reads.
                TcpClient reset = ConnectInstrument();
                reset.LingerState = new LingerOption(true, 0);
                Thread.Sleep(500);
                reset.Close();
                Thread.Sleep(500);
                // This packet is sent after the reset, on the connection that stayed open.
                byte[] packet = PacketTests.NewMessage("LAN3", 0).GetPacketBytes();
                Write(instrument, packet, 0, packet.Length);
                Assert.Equal("LAN3", NextArrived().LxiMessage.EventID);
            }
        }

        [Fact]
        public void AMalformedDatagramLeavesUdpListening()
        {
            using (LxiEventManager manager = StartListening())
            using (UdpClient instrument = new UdpClient())
            {
                // A five-byte datagram is reported as a message with EventID LXIERROR, and the
                // valid event sent after it still arrives.
                instrument.Send(new byte[5], 5, DestinationPath.LxiUdpAddress, c_port);
                m_sender.SendEvent("LAN4", m_udpPath);
                Assert.Equal("LXIERROR", NextArrived().LxiMessage.EventID);
                Assert.Equal("LAN4", NextArrived().LxiMessage.EventID);
            }
        }

        [Fact]
        public void TcpHandlersRunOneAtATimeInArrivalOrder()
        {
            using (LxiEventManager manager = StartListening())
            {
                // running counts the handlers inside this body at once and most keeps its peak, so
                // a peak of 1 shows that no two handlers overlapped.
                int running = 0, most = 0;
                manager.MessageArrived += (sender, args) =>
                {
                    most = Math.Max(most, Interlocked.Increment(ref running));
                    Thread.Sleep(50);
                    Interlocked.Decrement(ref running);
                };
                // The six TCP messages must be handed out in the order they were sent.
                for (int i = 0; i < 6; i++)
                    m_sender.SendEvent(PacketTests.NewMessage("LAN" + i, 0), m_tcpPath);
                for (int i = 0; i < 6; i++)
                    Assert.Equal("LAN" + i, NextArrived().LxiMessage.EventID);
                Assert.Equal(1, most);
            }
        }

        [Fact]
        public void TcpListeningComesBackAfterTheLostServerCouldNotBeRestartedAtOnce()
        {
            using (LxiEventManager manager = StartListening())
            {
                // Under Mono a process is found by the name of its file, so it is found first.
                Process[] lost = ServerProcesses();
                // Renaming the program file stops the keep-alive from restarting the killed server
                // until the finally block puts the name back.
                string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgilentLxiTcpEventServer.exe");
                File.Move(server, server + ".away");
                try
                {
                    foreach (Process process in lost)
                        process.Kill();
                    // Meanwhile the keep-alive timer fails to find the server program.
                    Thread.Sleep(1000);
                }
                finally
                {
                    File.Move(server + ".away", server);
                }
                // Once the file is back, listening must return without another
                // StartMessageNotification call.
                Assert.True(WaitUntil(TcpPortOpen));
                m_sender.SendEvent("LAN8", m_tcpPath);
                Assert.Equal("LAN8", NextArrived().LxiMessage.EventID);
            }
        }

        [Fact]
        public void ReceiveEventWaitsForTheWantedIdAndDomain()
        {
            using (LxiEventManager manager = StartListening())
            {
                // Only the third message has both the wanted id LAN7 and domain 0, which is what
                // ReceiveEvent waits for without a domain argument; the two before it are skipped.
                SendLater("LAN1/0", "LAN7/3", "LAN7/0");
                LxiEventMessage received = manager.ReceiveEvent("LAN7", 5000);
                Assert.Equal("LAN7", received.EventID);
                Assert.Equal(0, received.Domain);

                SendLater("LAN3/2");
                // LxiEventId.ALL matches any id, so the domain argument 2 alone selects the
                // message.
                Assert.Equal("LAN3", manager.ReceiveEvent(LxiEventId.ALL, 5000, 2).EventID);
            }
        }

        [Fact]
        public void ReceiveEventTimesOutAndLeavesManagerNotListening()
        {
            UseThreadPoolContext();
            using (LxiEventManager manager = new LxiEventManager())
            {
                manager.MessageArrived += (sender, args) => m_arrived.Add(args);
                SendLater("LAN1/0");
                // The manager never called StartMessageNotification; ReceiveEvent listens by
                // itself, and after the timeout a later UDP send raises no MessageArrived.
                Assert.Throws<TimeoutException>(() => manager.ReceiveEvent("LAN2", 1000));

                m_sender.SendEvent("LAN2", m_udpPath);
                Assert.Null(NextArrived());
            }
        }

        [Fact]
        public void ServerStartsWithFirstListenerAndEndsAfterLast()
        {
            // The test begins with no server running, so the process found next was started by
            // this listener.
            Assert.True(WaitForServerExit());
            LxiEventManager manager = StartListening();
            Assert.NotEmpty(ServerProcesses());
            // A client keeps the server alive on a 200 ms timer; let it reach the server once.
            Thread.Sleep(500);
            manager.Dispose();
            Assert.True(WaitForServerExit());
        }
    }
}
