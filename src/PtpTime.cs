using System;

namespace Agilent.TMFramework.Lxi.Timing
{
    /// <summary>
    /// A PTP (IEEE 1588) time stamp: seconds, nanoseconds and fractional nanoseconds
    /// counted since 1900 UTC.
    /// </summary>
    public class PtpTime
    {
        private static readonly DateTime s_epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const long c_ticksPerSecond = TimeSpan.TicksPerSecond;
        private const long c_nanoSecondsPerTick = 100;

        private UInt64 m_seconds;
        private UInt32 m_nanoSeconds;
        private UInt16 m_fractionalNanoSeconds;

        /// <summary>
        /// Construct a PTP time of zero (1900 UTC)
        /// </summary>
        public PtpTime()
        {
        }

        /// <summary>
        /// Whole seconds since 1900 UTC
        /// </summary>
        public UInt64 Seconds
        {
            get { return m_seconds; }
            set { m_seconds = value; }
        }

        /// <summary>
        /// Nanoseconds within the second
        /// </summary>
        public UInt32 NanoSeconds
        {
            get { return m_nanoSeconds; }
            set { m_nanoSeconds = value; }
        }

        /// <summary>
        /// Fractions of a nanosecond, in units of 1/65536 nanosecond
        /// </summary>
        public UInt16 FractionalNanoSeconds
        {
            get { return m_fractionalNanoSeconds; }
            set { m_fractionalNanoSeconds = value; }
        }

        /// <summary>
        /// Gets the current time of the system clock
        /// </summary>
        public static PtpTime Now
        {
            get { return FromUtcTime(DateTime.UtcNow); }
        }

        /// <summary>
        /// Construct a PtpTime from a System.DateTime in UTC.
        /// </summary>
        public static PtpTime FromUtcTime(DateTime time)
        {
            long ticks = time.Ticks - s_epoch.Ticks;
            PtpTime timePtp = new PtpTime();
            timePtp.Seconds = (UInt64)(ticks / c_ticksPerSecond);
            timePtp.NanoSeconds = (UInt32)((ticks % c_ticksPerSecond) * c_nanoSecondsPerTick);
            return timePtp;
        }

        /// <summary>
        /// Construct a PtpTime from a System.DateTime in the local time zone.
        /// </summary>
        public static PtpTime FromLocalTime(DateTime time)
        {
            return FromUtcTime(time.ToUniversalTime());
        }

        /// <summary>
        /// Converts to a System.DateTime in UTC, rounded to the nearest tick (100 ns).
        /// </summary>
        public DateTime ToUtcTime()
        {
            double nanoSeconds = m_nanoSeconds + (m_fractionalNanoSeconds / 65536.0);
            long ticks = (long)m_seconds * c_ticksPerSecond + (long)Math.Round(nanoSeconds / c_nanoSecondsPerTick);
            return new DateTime(s_epoch.Ticks + ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns a string in the form of Seconds:Nanoseconds since 1900 UTC
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}", m_seconds, m_nanoSeconds);
        }

        /// <summary>
        /// Gets the local time formatted in the culture's full date and long time form
        /// (for example: Friday, August 12, 2011 1:26:05 PM)
        /// </summary>
        public string ToLocalTimeString()
        {
            return ToUtcTime().ToLocalTime().ToString("F");
        }
    }
}
