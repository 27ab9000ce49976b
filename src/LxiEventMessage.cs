using System;
using System.Collections;

namespace Agilent.TMFramework.Lxi.Event
{    
    /// <summary>
    /// LXI Event Message
    /// </summary>
    /// <remarks>
    /// As specified by IPE-488.1 - Event Messages
    /// </remarks>
    [Serializable()]
    public class LxiEventMessage
    {
        private string m_eventID;
        private int m_domain;
        private LxiEventFlags m_flags;
        private long m_sequence;
        
        private char[] m_hwDetect;

        /// <summary>
        /// LXI Event Time Stamp
        /// </summary>
        private LxiEventTime m_time;

        private LxiData[] m_data;

        private string m_notes;

        // Packet format offsets (all lengths are in bytes)
        private const int c_hwDetectOffset = 0;
        /// <summary>
        /// Fixed header: 38 bytes, then data blocks. Each block is a 2-byte length, a 1-byte ID and
        /// the data. A 2-byte zero length ends the blocks. Multi-byte fields are big-endian.
        /// </summary>
        private const int c_domainOffset = 3;
        private const int c_eventIdOffset = 4;
        private const int c_sequenceOffset = 20;
        private const int c_timeStampOffset = 24;
        private const int c_timeSecondsOffset = 24;
        private const int c_timeNanosecondsOffset = 28;
        private const int c_timeFractionalNanosecondsOffset = 32;
        private const int c_epochOffset = 34;
        private const int c_flagsOffset = 36;
        private const int c_dataLengthOffset = 38;
        private const int c_dataIdentifierOffset = 40;
        private const int c_dataOffset = 41;

        /// <summary>
        /// Construct an LXI event
        /// </summary>
        public LxiEventMessage()
        {
            this.Time = new LxiEventTime();
            this.Data = new LxiData[0];
            this.m_hwDetect = "LXI".ToCharArray();
            m_eventID = "LAN0";
            m_domain = LxiEventMessage.DefaultDomain;
            m_flags = LxiEventFlags.None;
            m_sequence = 0;
        }

        /// <summary>
        /// Gets the default LXI Domain (0)
        /// </summary>
        public static int DefaultDomain
        {
            get { return 0; }
        }

        /// <summary>
        /// Get the default packet size
        /// </summary>
        static public int DefaultPacketSize
        {
            // 38 header bytes plus the 2-byte terminator. This is the size of a packet with no
            // data blocks and the minimum that parsing accepts.
            get { return c_dataIdentifierOffset; }
        }

        /// <summary>
        /// Get the packet bytes for this LXI Event message.
        /// </summary>
        /// <returns></returns>
        public byte[] GetPacketBytes()
        {
            // 40 bytes plus 3 per block plus the data. One 5-byte block gives 48 bytes.
            int packetLength = GetPacketLength();
            byte[] bytes = new byte[packetLength];

            // HW Detect
            Marshal(c_hwDetectOffset, 3, ref bytes, this.HWDetect);

            // domain
            Marshal(c_domainOffset, 1, ref bytes, this.Domain);

            // event id (must be 16 char)
            Marshal(c_eventIdOffset, 16, ref bytes, this.EventID.ToCharArray());

            // sequence
            Marshal(c_sequenceOffset, 4, ref bytes, this.Sequence);

            // Write the time
            int epoch = (int)(this.Time.Seconds / Math.Pow(2, 32));
            // Epoch holds the upper 16 bits of Seconds and this field the lower 32. Seconds = 2^32
            // + 5 gives epoch 1 and seconds 5. The Seconds limit of 2^48 - 1 keeps epoch within
            // its 2 bytes.
            long seconds = (long)(Time.Seconds - (epoch * Math.Pow(2, 32)));
            // Whole nanoseconds are truncated. The remainder is written in units of 1/65536 ns.
            // For example, 0.25 ns is written as 16384.
            int nanoseconds = (int)(Time.FractionalSeconds * 1e9);
            double temp1 = Time.FractionalSeconds - (nanoseconds * 1e-9);
            UInt16 fractionalNanoseconds = (UInt16)(temp1 * 65536.0 * 1e9);
            Marshal(c_timeStampOffset, 4, ref bytes, seconds);
            Marshal(c_timeNanosecondsOffset, 4, ref bytes, nanoseconds);
            Marshal(c_timeFractionalNanosecondsOffset, 2, ref bytes, fractionalNanoseconds);
            Marshal(c_epochOffset, 2, ref bytes, epoch);

            // Event flags
            Marshal(c_flagsOffset, 2, ref bytes, (int)this.Flags);

            // Data
            int offset = c_dataLengthOffset;
            // Zero-length blocks are rejected because a zero length on the wire marks the end of
            // data. One would end parsing early. After the loop, offset points at the 2-byte
            // terminator.
            foreach (LxiData data in this.Data)
            {
                if (data.Bytes != null && data.Length > 0)
                {
                    Marshal(offset, 2, ref bytes, data.Length);
                    offset += 2;
                    // The ID takes one byte, so only ID % 256 is written for non-negative IDs.
                    Marshal(offset++, 1, ref bytes, data.ID);
                    Marshal(offset, data.Length, ref bytes, data.Bytes);
                    offset += data.Length;
                }
                else
                {
                    throw new ApplicationException("LxiEventMessage.Data elements must have at least one data byte.");
                }
            }

            // Write "no more data" character
            Marshal(offset, 2, ref bytes, 0);

            return bytes;
        }

        /// <summary>
        /// Parse packet bytes and return an LxiEventMessage object.
        /// </summary>
        /// <param name="packetBytes">Packet bytes received</param>
        /// <param name="offset">Offset into packet for event</param>
        /// <param name="length">Length of received packet less length of anything before offset</param>
        /// <returns>
        /// New LxiEventMessage instance
        /// </returns>
        static public LxiEventMessage ParsePacketBytes(Byte[] packetBytes, ref int offset, ref int length)
        {
            // offset and length are in/out, so several messages can be read from one buffer. A
            // 48-byte packet with one 5-byte block and offset 0 returns offset 48 and length 0.
            LxiEventMessage ev = new LxiEventMessage();

            // Covers the fixed header plus the first length word. Each data block is checked
            // inside the loop.
            if( length < LxiEventMessage.DefaultPacketSize )
                throw( new Exception("Invalid Event Packet, too small") );

            // HWDetect (0-2)
            ev.HWDetect = DemarshalChar( offset + c_hwDetectOffset, 3, packetBytes );

            // Domain (3)
            ev.Domain = DemarshalInt( offset + c_domainOffset, 1, packetBytes );

            // EventId (4-19)
            ev.EventID = new String(DemarshalChar(offset + c_eventIdOffset, 16, packetBytes));

            // Sequence (20-23)
            ev.Sequence = DemarshalLong( offset + c_sequenceOffset, 4, packetBytes );

            // Seconds_LSB (24-27)
            long seconds = DemarshalLong( offset + c_timeSecondsOffset, 4, packetBytes );

            // Nanoseconds (28-31)
            int nanoseconds = DemarshalInt( offset + c_timeNanosecondsOffset, 4, packetBytes );

            // Fractional nanoseconds (32-33)
            int fractionalNanoseconds = DemarshalInt( offset + c_timeFractionalNanosecondsOffset, 2, packetBytes );

            // Epoch (34-35)
            int epoch = DemarshalInt( offset + c_epochOffset, 2, packetBytes );

            // Fix up the time
            ev.Time.Seconds = seconds + (epoch * Math.Pow(2, 32));
            // Inverts GetPacketBytes. The largest epoch and seconds (65535 * 2^32 + 2^32 - 1)
            // equal the Seconds limit exactly. A nanoseconds field that pushes the sum above 1
            // makes the setter throw.
            ev.Time.FractionalSeconds = (nanoseconds * 1e-9) + ((fractionalNanoseconds / 65536.0) * 1e-9);


            // Event Flags (36-37)
            int flags = DemarshalInt( offset + c_flagsOffset, 2, packetBytes );
            // Unknown flag bits are kept as received.
            ev.Flags = (LxiEventFlags)flags;
            
            // DataStart
            int dataOffset = offset + c_dataLengthOffset;

            // DataLength (38-39)
            int dataLength = DemarshalInt( dataOffset, 2, packetBytes );

            // DataPacket
            ArrayList dataPackets = new ArrayList();

            // Skips the length word read above. dataOffset now points at the block ID.
            dataOffset += 2;
            while (dataLength > 0)
            {
                // Checks that the ID byte and the data fit. In the 48-byte example: 40 + 5 + 1 =
                // 46 bytes are needed.
                if (length < (dataOffset - offset + dataLength + 1))
                    throw (new Exception("Data block format error"));

                LxiData dat = new LxiData();
                dat.ID = DemarshalInt(dataOffset++, 1, packetBytes); // ID
                dat.Bytes = DemarshalBytes(dataOffset, dataLength, packetBytes); // Data
                dataOffset += dataLength;

                dataPackets.Add(dat);

                // Checks that the next length word fits. In the same example: 46 + 2 = 48 bytes
                // are needed.
                if (length < (dataOffset - offset + 2))
                    throw (new Exception("Data block format error"));

                dataLength = DemarshalInt(dataOffset, 2, packetBytes);
                dataOffset += 2;
            }

            ev.Data = new LxiData[dataPackets.Count];
            int j = 0;
            foreach (LxiData dataPacket in dataPackets.ToArray())
            {
                ev.Data[j++] = dataPacket;
            }

            // The bytes consumed include the zero terminator.
            length = length - (dataOffset - offset);
            offset = dataOffset;

            return( ev );
        }

        /// <summary>
        /// Generate a somewhat verbose string of the event message, for debugging.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string s = "";
            s += "HW Detect:  " + new string(HWDetect) + "\r\n";
            s += "Domain:     " + Domain.ToString() + "\r\n";
            s += "EventId:    " + EventID + "\r\n";
            s += "Sequence:   " + Sequence.ToString() + "\r\n";
            // The fraction is shown as nanoseconds, truncated to 9 digits.
            s += String.Format("TimeStamp:  {0}.{1:D9}\r\n", Time.Seconds, (long)(Time.FractionalSeconds * 1e9));
            s += "Flags:      0x" + ((Int16)Flags).ToString("x4") + "\r\n";
            s += "  [ ";
            if ((Flags & LxiEventFlags.Acknowledgement) != 0) s += "Ack ";
            if ((Flags & LxiEventFlags.Error) != 0) s += "Err ";
            // When Stateless is set the slope bit is not reported.
            if ((Flags & LxiEventFlags.Stateless) != 0) s += "Stateless ";
            else if ((Flags & LxiEventFlags.HWSlope) != 0) s += "Pos Slope ";
            else s += "Neg Slope ";
            if ((Flags & LxiEventFlags.Retransmission) != 0) s += "Retrans ";
            s += "]\r\n";

            foreach (LxiData data in Data)
            {
                if (data.Bytes != null)
                {
                    s += "Data:       Id = " + data.ID.ToString() + " Length = " + data.Length.ToString() + "\r\n";
                    int i;
                    // Hex dump, 8 bytes per line with a gap after the fourth. ".." pads the last
                    // short line. The text column shows control characters as '.'.
                    for (i = 0; i < data.Bytes.Length; i += 8)
                    {
                        s += "  ";
                        int j;
                        for (j = 0; j < 8; j++)
                        {
                            if (i + j < data.Bytes.Length)
                                s += data.Bytes[i + j].ToString("x2");
                            else
                                s += "..";
                            if (j == 3)
                                s += " ";
                        }
                        s += "  ";
                        s = s + GetDataBytesAsString(data.Bytes, i, 8) + "\r\n";
                    }
                }
            }

            s += m_notes;

            return s;
        }

        internal void AddNote(string note)
        {
            m_notes += note;
        }

        /// <summary>
        /// Event Time
        /// </summary>
        public LxiEventTime Time
        {
            get
            {
                return m_time;
            }
            set
            {
                m_time = value;
            }
        }

        /// <summary>
        /// From IEEE 488.1, should be set to "LXI"
        /// </summary>
        public char[] HWDetect
        {
            get
            {
                return m_hwDetect;
            }
            set
            {
                int valCount = 3;
                // At most the first 3 characters are kept, matching the 3-byte field. Extra
                // characters are dropped.
                if (value.Length < 3) valCount = value.Length;
                {
                    // A shorter value leaves no characters of the previous one behind.
                    m_hwDetect = new char[valCount];
                    Array.Copy(value, m_hwDetect, valCount);
                }
            }
        }

        /// <summary>
        /// LXI Event ID
        /// </summary>
        public string EventID
        {
            get
            {
                return m_eventID;
            }
            set
            {
                m_eventID = value;
                // Cut to 16 characters so the 16-byte field is never overrun. Shorter IDs are
                // zero-padded on the wire and lose the padding when parsed.
                if (m_eventID.Length > 16)
                {
                    m_eventID = value.Substring(0, 16);
                }
            }
        }

        /// <summary>
        /// LXI Event Domain
        /// </summary>
        public int Domain
        {
            get
            {
                return m_domain;
            }
            set
            {
                // Must fit the 1-byte domain field.
                if (value < 0 || value > 255)
                {
                    throw new ArgumentException("Domain must be between 0 and 255.");
                }
                m_domain = value;
            }
        }

        /// <summary>
        /// LXI Event Flags
        /// </summary>
        public LxiEventFlags Flags
        {
            get
            {
                return m_flags;
            }
            set
            {
                m_flags = value;
            }
        }

        /// <summary>
        /// LXI Event Sequence ID
        /// </summary>
        public Int64 Sequence
        {
            get
            {
                return m_sequence;
            }
            set
            {
                // Only the low 32 bits of non-negative values reach the 4-byte wire field.
                m_sequence = value;
            }
        }

        /// <summary>
        /// Array of event data packets.
        /// </summary>
        public LxiData[] Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
            }
        }

        // Return integer value of byte range from a byte array of the given length
        private static int DemarshalInt(int start, int length, byte[] c)
        {
            // Big-endian: bytes 0x01 0x02 give 258. Four-byte fields that need all 32 bits
            // unsigned are read with DemarshalLong.
            int result = 0;
            for (int i = 0; i < length; i++)
            {
                result = (result * 256) + c[start + i];
            }

            return result;
        }

        // Return integer value of byte range from a byte array of the given length
        private static long DemarshalLong(int start, int length, byte[] c)
        {
            long result = 0;
            for (int i = 0; i < length; i++)
            {
                result = (result * 256) + c[start + i];
            }

            return result;
        }

        // Return a copy of a byte range from a byte array of the given length
        private static byte[] DemarshalBytes(int start, int length, byte[] packetBytes)
        {
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = packetBytes[start + i];
            }

            return result;
        }

        // Return character array from a byte array of the given length
        private static char[] DemarshalChar(int start, int length, byte[] c)
        {
            // Reading stops at the first zero byte, so zero padding is dropped. Each byte maps
            // directly to the char of the same value, 0-255.
            char[] charResult = new char[length];

            int i;
            for (i = 0; i < length; i++)
            {
                if (c[start + i] == 0)
                    break;
                charResult[i] = (char)c[start + i];
            }
            char[] result = new char[i];
            for (int j = 0; j < i; j++)
            {
                result[j] = charResult[j];
            }

            return result;
        }

        // Calculate length in bytes of the packet for this event
        private int GetPacketLength()
        {
            int length = c_dataIdentifierOffset;
            foreach (LxiData dataPacket in this.Data)
            {
                // Null elements are rejected here, before any byte of the packet is written.
                if (dataPacket == null)
                    throw (new ApplicationException("LxiEventMessage.Data elements cannot be null."));

                // Per block: 2 length bytes, 1 ID byte and the data.
                length += dataPacket.Length + 1 + 2;
            }

            return length;
        }

        // Copy data into an array the indicated length, padding with zero.
        private void Marshal(int start, int length, ref byte[] target, byte[] source)
        {
            // The caller must keep source within length. Longer input writes past the field.
            for (int i = 0; i < source.Length; i++)
            {
                target[start + i] = source[i];
            }
            for (int i = source.Length; i < length; i++)
            {
                target[start + i] = (byte)0;
            }
        }

        // Copy data into an array the indicated length, padding with zero.
        private void Marshal(int start, int length, ref byte[] target, char[] source)
        {
            for (int i = 0; i < source.Length; i++)
            {
                target[start + i] = (byte)source[i];
            }
            for (int i = source.Length; i < length; i++)
            {
                target[start + i] = (byte)0;
            }
        }

        // Copy data into an array the indicated length, padding with zero.
        private void Marshal(int start, int length, ref byte[] target, long val)
        {
            // Writes the low `length` bytes, most significant first. 258 with length 2 gives 0x01
            // 0x02. Higher bytes are dropped.
            for (int i = 0; i < length; i++)
            {
                target[start + length - i - 1] = (byte)(val % 256);
                val /= 256;
            }
        }

        // Copy data into an array the indicated length, padding with zero.
        private void Marshal(int start, int length, ref byte[] target, int val)
        {
            Marshal(start, length, ref target, (long)val);
        }

        private string GetDataBytesAsString(byte[] dataBytes, int start, int length)
        {
            string result = "";

            int iMax = start + length;
            if (iMax > dataBytes.Length)
                iMax = dataBytes.Length;

            for (int i = start; i < iMax; i++)
            {
                if (char.IsControl((char)dataBytes[i]))
                {
                    result += ".";
                }
                else
                {
                    result = result + (char)dataBytes[i];
                }
            }

            return result;
        }
    }

    /// <summary>
    /// LXI Data (each packet of data in an event message).
    /// </summary>
    [Serializable()]
    public class LxiData
    {
        /// <summary>
        /// Construct an lxi data object
        /// </summary>
        public LxiData()
        {
            m_dataBytes = new byte[0];
            m_id = 0;
        }

        /// <summary>
        /// Construct an lxi data object from data bytes and ID.
        /// </summary>
        /// <param name="dataBytes">Data bytes</param>
        /// <param name="id">LxiData ID</param>
        public LxiData(byte[] dataBytes, int id)
        {
            // The array is kept by reference, so later changes to it appear in packets built
            // afterwards.
            m_dataBytes = dataBytes;
            m_id = id;
        }

        /// <summary>
        /// Length of the data bytes
        /// </summary>
        public int Length
        {
            get
            {
                // A null array reads as length 0, which GetPacketBytes rejects.
                if (m_dataBytes != null)
                {
                    return m_dataBytes.Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// LxiData ID (according to IEEE 488.1)
        /// </summary>
        public int ID
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        /// <summary>
        /// Data bytes
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                return m_dataBytes;
            }
            set
            {
                m_dataBytes = value;
            }
        }

        #region Private members

        private byte[] m_dataBytes;
        private int m_id;

        #endregion
    }

    /// <summary>
    /// Time Stamp for an LXI Event
    /// </summary>
    [Serializable()]
    public class LxiEventTime
    {
        private double m_seconds;
        private double m_fractionalSeconds;
        /// <summary>
        /// 2^48 - 1, the largest count that 16-bit epoch plus 32-bit seconds can carry.
        /// </summary>
        private const double c_maxSeconds = 2.81474976710655e+14;

        /// <summary>
        /// Construct a new LXI event time stamp
        /// </summary>
        public LxiEventTime()
        {
        }

        /// <summary>
        /// Get the seconds
        /// </summary>
        public double Seconds
        {
            get
            {
                return m_seconds;
            }
            set
            {
                if (value > c_maxSeconds)
                {
                    throw new ArgumentException("Seconds should be less than " + c_maxSeconds.ToString());
                }
                if (value < 0)
                {
                    throw new ArgumentException("Seconds cannot be negative");
                }
                // Casting to Int64 drops any fraction. A mismatch means the value was not whole.
                // Fractions belong in FractionalSeconds.
                double temp = (Int64)value;
                if (temp != value)
                {
                    throw new ArgumentException("Seconds should be an integer number of seconds");
                }
                m_seconds = value;
            }
        }

        /// <summary>
        /// Get the fractional seconds
        /// </summary>
        public double FractionalSeconds
        {
            get
            {
                return m_fractionalSeconds;
            }
            set
            {
                // Only values above 1 are rejected.
                if (value > 1)
                {
                    throw new ArgumentException("FractionalSeconds should be less than 1");
                }
                m_fractionalSeconds = value;
            }
        }

        /// <summary>
        /// Get the value of this instance of the System.DateTime structure to be the 
        /// current local time and data.
        /// </summary>
        /// <value>An object whose value is the current local date and time.</value>
        /// <returns>An LxiEventTime object containing the value of the current instance expressed as a local time.</returns>
        /// <remarks>
        /// <para>
        /// This method is synonymous with calling the D:System.DateTime.None|System.DateTime.Now
        /// property which exists in .Net, however the System.DateTime.Now property exhibits poor
        /// clock accuracy.  This method overcomes the poor accuracy (+/-15ms) by providing clock
        /// resolution less than 10us and  clock accuracy less than 100us (typical accuracy ~10us)
        /// </para>
        /// <para>
        /// When greater accuracy and a higher resolution is required then this class will
        /// support all of the features of <see cref="Agilent.TMFramework.Lxi.Timing.PtpManager"/>.
        /// </para>
        /// </remarks>
        public static LxiEventTime Now
        {
            get
            {
                Agilent.TMFramework.Lxi.Timing.PtpTime timePtp = Agilent.TMFramework.Lxi.Timing.PtpTime.Now;
                return FromPtpTime(timePtp);
            }
        }

        /// <summary>
        /// Gets a System.DateTime that is set to the current date and time on this computer,
        /// expressed as the Coordinated Universal Time (UTC).
        /// </summary>
        /// <value>An object whose value is the current UTC date and time</value>
        /// <returns>A <see cref="System.DateTime"/> whose value is the current UTC date and time.</returns>
        /// <remarks>
        /// <para>
        /// This method is synonymous with calling the <see cref="System.DateTime.UtcNow"/>
        /// property which exists in .Net, however the <see cref="System.DateTime.UtcNow"/>
        /// property exhibits poor clock accuracy.  This method overcomes the poor accuracy
        /// (+/-15ms) by providing clock resolution less than 10us and  clock accuracy less
        /// than 100us (typical accuracy ~10us)
        /// </para>
        /// <para>
        /// When greater accuracy and a higher resolution is required then this class will
        /// support all of the features of <see cref="Agilent.TMFramework.Lxi.Timing.PtpManager"/>.
        /// </para>
        /// </remarks>
        public static DateTime UtcNow
        {
            get
            {
                Agilent.TMFramework.Lxi.Timing.PtpTime timePtp = Agilent.TMFramework.Lxi.Timing.PtpTime.Now;
                return timePtp.ToUtcTime();

            }
        }

        /// <summary>
        /// Returns a string representation of an LxiEventTime object.
        /// </summary>
        /// <returns>
        /// Returns a string in the form of Seconds:Nanoseconds since 1900 UTC
        /// </returns>
        public override string ToString()
        {
            return ToPtpTime().ToString();
        }

        /// <summary>
        /// Gets a string of the time formatted for the local culture.
        /// </summary>
        /// <returns>String of the current time formatted as a date related to the local culture (for example: Friday, August 12, 2011 1:26:05 PM)</returns>
        public string ToLocalTimeString()
        {
            return this.ToPtpTime().ToLocalTimeString();
        }

        /// <summary>
        /// Converts the value of the current System.DateTime object to local time.
        /// </summary>
        /// <returns>
        /// A System.DateTime whose Kind property is System.DateTimeKind.Local, and whose 
        /// value is the local time equivalent to the value of the current System.DateTime 
        /// object, or System.DateTime.MaxValue if the converted value is too large to be 
        /// represented by a System.DateTime object, or System.DateTime.MinValue if the 
        /// converted value is too small to be represented as a System.DateTime object.
        /// </returns>
        public DateTime ToLocalTime()
        {
            return ToUtcTime().ToLocalTime();
        }

        /// <summary>
        /// Converts the value of the current LxiEventTime object to a System.DateTime r
        /// epresenting UTC time.
        /// </summary>
        /// <returns>
        /// A System.DateTime whose Kind property is System.DateTimeKind.Utc, and whose 
        /// value is the UTC equivalent to the value of the current LxiEventTime object.
        /// </returns>
        public DateTime ToUtcTime()
        {
            Agilent.TMFramework.Lxi.Timing.PtpTime timePtp = ToPtpTime();
            return timePtp.ToUtcTime();
        }

        /// <summary>
        /// Construct a new LxiEventTime object from a System.DateTime in UTC.
        /// </summary>
        /// <param name="time">A System.DateTime object to convert.</param>
        /// <returns>a new LxiEventTime object.</returns>
        public static LxiEventTime FromUtcTime(DateTime time)
        {
            Agilent.TMFramework.Lxi.Timing.PtpTime timePtp = Agilent.TMFramework.Lxi.Timing.PtpTime.FromUtcTime(time);
            return FromPtpTime(timePtp);
        }

        /// <summary>
        /// Construct a new LxiEventTime object from a System.DateTime in the
        /// local system culture.
        /// </summary>
        /// <param name="time">A System.DateTime object to convert.</param>
        /// <returns>a new LxiEventTime object.</returns>
        public static LxiEventTime FromLocalTime(DateTime time)
        {
            Agilent.TMFramework.Lxi.Timing.PtpTime timePtp = Agilent.TMFramework.Lxi.Timing.PtpTime.FromLocalTime(time);
            return FromPtpTime(timePtp);
        }

        /// <summary>
        /// Construct a new LxiEventTime object from a PtpTime object.
        /// </summary>
        /// <param name="timePtp">A PtpTime to convert</param>
        /// <returns>a new LxiEventTime object.</returns>
        public static LxiEventTime FromPtpTime(Agilent.TMFramework.Lxi.Timing.PtpTime timePtp)
        {
            LxiEventTime time = new LxiEventTime();
            time.Seconds = timePtp.Seconds;
            // Fractional nanoseconds are in units of 1/65536 ns, as on the wire.
            time.FractionalSeconds = (timePtp.NanoSeconds * 1e-9) + ((timePtp.FractionalNanoSeconds / 65536.0) * 1e-9);
            return time;
        }

        /// <summary>
        /// Converts the value of the current LxiEventTimeobject to a PtpTime object.
        /// </summary>
        /// <returns>a new PtpTime object.</returns>
        public Agilent.TMFramework.Lxi.Timing.PtpTime ToPtpTime()
        {
            Agilent.TMFramework.Lxi.Timing.PtpTime timePtp;
            timePtp = new Agilent.TMFramework.Lxi.Timing.PtpTime();
            timePtp.Seconds = (UInt64)Seconds;
            // The same split as GetPacketBytes: whole nanoseconds, then the remainder in 1/65536
            // ns units.
            timePtp.NanoSeconds = (UInt32)(FractionalSeconds * 1e9);
            double temp = FractionalSeconds - (timePtp.NanoSeconds * 1e-9);
            timePtp.FractionalNanoSeconds = (UInt16)(temp * 65536.0 * 1e9);
            return timePtp;
        }

        /// <summary>
        /// Calculate the time span from one time to another.
        /// </summary>
        /// <param name="spanStartTime">The staring time of the time span</param>
        /// <returns>A representation of the time span in seconds.</returns>
        public double TimeSpanFrom(LxiEventTime spanStartTime)
        {
            // From 8.75 s to 10.25 s: 10 - 8 + (0.25 - 0.75) = 1.5.
            return Seconds - spanStartTime.Seconds + (FractionalSeconds - spanStartTime.FractionalSeconds);
        }
    }
}
