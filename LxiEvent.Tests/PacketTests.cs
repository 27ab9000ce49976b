/*
 * Round-trips LxiEventMessage through GetPacketBytes and ParsePacketBytes and checks how parsing
 * fails. ParsePacketBytes takes the buffer together with an offset and length passed by reference,
 * and moves them past each packet it reads. Repeated calls therefore read several packets from one
 * buffer. NewMessage and Parse are shared with the send and receive tests.
 */
using System;
using System.Text;
using Agilent.TMFramework.Lxi.Event;
using Xunit;

namespace Agilent.TMFramework.Lxi.Event.Tests
{
    public class PacketTests
    {
        internal static LxiEventMessage NewMessage(string id, int domain)
        {
            LxiEventMessage message = new LxiEventMessage();
            message.EventID = id;
            message.Domain = domain;
            return message;
        }

        internal static LxiEventMessage Parse(byte[] bytes)
        {
            // Parses from the start of the whole array; the advanced offset and length are
            // dropped.
            int offset = 0, length = bytes.Length;
            return LxiEventMessage.ParsePacketBytes(bytes, ref offset, ref length);
        }

        [Fact]
        public void PacketRoundTripKeepsEveryField()
        {
            LxiEventMessage message = NewMessage("LAN3", 7);
            message.Sequence = 42;
            message.Flags = LxiEventFlags.Error | LxiEventFlags.Stateless;
            message.Time.Seconds = 5000000000;  // above 2^32, so the epoch field is used
            message.Time.FractionalSeconds = 0.5;
            message.Data = new LxiData[] { new LxiData(Encoding.ASCII.GetBytes("hello"), 3) };

            LxiEventMessage parsed = Parse(message.GetPacketBytes());

            Assert.Equal("LXI", new string(parsed.HWDetect));
            Assert.Equal("LAN3", parsed.EventID);
            Assert.Equal(7, parsed.Domain);
            Assert.Equal(42, parsed.Sequence);
            Assert.Equal(message.Flags, parsed.Flags);
            Assert.Equal(5000000000, parsed.Time.Seconds);
            Assert.Equal(0.5, parsed.Time.FractionalSeconds);
            Assert.Single(parsed.Data);
            Assert.Equal(3, parsed.Data[0].ID);
            Assert.Equal("hello", Encoding.ASCII.GetString(parsed.Data[0].Bytes));
        }

        [Fact]
        public void TwoPacketsInOneBufferParseOneAfterTheOther()
        {
            byte[] first = NewMessage("LAN1", 1).GetPacketBytes();
            byte[] second = NewMessage("LAN2", 2).GetPacketBytes();
            byte[] buffer = new byte[first.Length + second.Length];
            first.CopyTo(buffer, 0);
            second.CopyTo(buffer, first.Length);

            int offset = 0, length = buffer.Length;
            Assert.Equal("LAN1", LxiEventMessage.ParsePacketBytes(buffer, ref offset, ref length).EventID);
            // After one packet, the offset has moved by exactly that packet's size and length
            // holds only what remains, which here is the second packet.
            Assert.Equal(first.Length, offset);
            Assert.Equal(second.Length, length);
            Assert.Equal("LAN2", LxiEventMessage.ParsePacketBytes(buffer, ref offset, ref length).EventID);
            Assert.Equal(0, length);
        }

        [Fact]
        public void BadPacketsThrow()
        {
            // A buffer of 39 zero bytes must throw a plain Exception; Assert.Throws requires that
            // exact type, not a subtype.
            int offset = 0, length = 39;
            Assert.Throws<Exception>(() => LxiEventMessage.ParsePacketBytes(new byte[39], ref offset, ref length));

            LxiEventMessage message = NewMessage("LAN0", 0);
            message.Data = new LxiData[] { new LxiData(new byte[10], 1) };
            byte[] bytes = message.GetPacketBytes();
            // Cutting five bytes off the end leaves the data block claiming more bytes than
            // remain, which is reported as a data block format error.
            length = bytes.Length - 5;
            Exception overrun = Assert.Throws<Exception>(() => LxiEventMessage.ParsePacketBytes(bytes, ref offset, ref length));
            Assert.Equal("Data block format error", overrun.Message);

            // A null entry in Data fails when the packet is built, before any parsing.
            message.Data = new LxiData[] { null };
            Assert.Throws<ApplicationException>(() => message.GetPacketBytes());
        }
    }
}
