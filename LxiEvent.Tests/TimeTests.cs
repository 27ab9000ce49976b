/*
 * Checks LxiEventTime conversion to and from DateTime in UTC and local time, its string form, the
 * difference between two times, and which Seconds values the setter rejects.
 */
using System;
using Agilent.TMFramework.Lxi.Event;
using Xunit;

namespace Agilent.TMFramework.Lxi.Event.Tests
{
    public class TimeTests
    {
        [Fact]
        public void TimeConvertsFromAndBackToDateTime()
        {
            // The added 1234567 ticks give a fraction of a second finer than a millisecond, so the
            // round trip has to keep tick precision.
            DateTime utc = new DateTime(2011, 8, 12, 20, 26, 5, DateTimeKind.Utc).AddTicks(1234567);
            DateTime backUtc = LxiEventTime.FromUtcTime(utc).ToUtcTime();
            Assert.Equal(utc, backUtc);
            Assert.Equal(DateTimeKind.Utc, backUtc.Kind);

            DateTime local = new DateTime(2011, 8, 12, 13, 26, 5, DateTimeKind.Local).AddTicks(7654321);
            Assert.Equal(local, LxiEventTime.FromLocalTime(local).ToLocalTime());
            Assert.Equal(local.ToString("F"), LxiEventTime.FromLocalTime(local).ToLocalTimeString());
        }

        [Fact]
        public void ToStringAndTimeSpanFrom()
        {
            DateTime start = new DateTime(1900, 1, 1, 0, 0, 10, DateTimeKind.Utc).AddTicks(5);
            LxiEventTime time = LxiEventTime.FromUtcTime(start);
            // Ten seconds after 1900 plus 5 ticks, which are 500 ns, prints as "10:500".
            Assert.Equal("10:500", time.ToString());

            LxiEventTime later = LxiEventTime.FromUtcTime(start.AddSeconds(1.5));
            Assert.Equal(1.5, later.TimeSpanFrom(time), 9);
        }

        [Fact]
        public void SecondsRefusesBadValues()
        {
            LxiEventTime time = new LxiEventTime();
            // Negative, non-whole and too-large values each throw ArgumentException.
            Assert.Throws<ArgumentException>(() => time.Seconds = -1);
            Assert.Throws<ArgumentException>(() => time.Seconds = 1.5);
            Assert.Throws<ArgumentException>(() => time.Seconds = 3e14);
        }
    }
}
