using System;
using System.Collections.Generic;
using System.Text;

namespace Agilent.TMFramework.Lxi.Event
{
    /// <summary>
    /// Path of destinations to send an event.
    /// (See LXI 1.4 Signaling Section 3.7.1)
    /// </summary>
    /// <remarks>
    /// <para>
    /// The destinations in a send path are delimited by commas.
    /// It may be constructed with a comma delimited string
    /// of destinations, or by adding destinations using the "Add" method.
    /// </para>
    /// </remarks>
    public class DestinationPath
    {
        /// <summary>
        /// Gets the LXI multicast address for events
        /// </summary>
        public static String LxiUdpAddress { get { return "224.0.23.159"; } }

        /// <summary>
        /// Gets the LXI port number for LXI Network Ports
        /// </summary>
        public static Int32 LxiPort { get { return 5044; } }

        /// <summary>
        /// Gets the "All" address (send to all domains)
        /// </summary>
        public static String AllAddress { get { return "ALL"; } }

        /// <summary>
        /// Separates destinations in a path string. Path writes it followed by a space.
        /// </summary>
        const char c_destinationDelimiter = ',';

        /// <summary>
        /// Keeps insertion order and duplicates. Path and Destinations both reflect this order.
        /// </summary>
        private List<Destination> m_destinations = new List<Destination>();

        /// <summary>
        /// Constructor
        /// </summary>
        public DestinationPath()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="destinationString">
        /// String containing delimited list of destinations (see Path property for detailed description)
        /// </param>
        public DestinationPath(string destinationString)
        {
            // A bad entry makes Destination throw ArgumentException, so no object is constructed.
            this.Add(destinationString);
        }

        /// <summary>
        /// The LXI specified Destination Path ("224.0.23.159:5044")
        /// </summary>
        public static DestinationPath DefaultDestinationPath
        {
            get
            {
                // Each read builds a new instance, so callers can change it without affecting
                // anyone else.
                DestinationPath defaultPath = new DestinationPath();
                defaultPath.Add(DestinationPath.LxiUdpAddress, DestinationPath.LxiPort);
                return defaultPath;
            }
        }

        /// <summary>
        /// Get the Destination Path
        /// </summary>
        /// <remarks>
        /// <para>
        /// A "path" consists of a comma delimited list of destinations, for example:
        /// "203.0.113.3:2000, 192.168.1.1, 224.0.23.159, ALL".
        /// </para>
        /// <para>
        /// Individual destinations are delimited with a comma (",").
        /// For each destination (or in other words, between each comma),
        /// destinations are formatted as "IP_address:port"
        /// where ":port" is optional (defaults to LXI Port 5044), for example:
        /// "192.168.1.1:2000"
        ///     192.168.1.1 port 2000
        /// "192.168.1.1"
        ///     192.168.1.1 port 5044 (LXI Port)
        /// "ALL"
        ///     Destination "ALL" is simply a shortcut for 224.0.23.159, port 5044
        /// </para>
        /// <para>
        /// Examples:
        /// "127.0.0.1:2000"                  (one destination)
        /// "203.0.113.10, 203.0.113.11:2000"   (two destinations, delimited by comma)
        /// "203.0.113.8:2000, 192.168.3.5:2002, 224.0.23.159, ALL"   (three destinations, plus all via shortcut)
        /// </para>
        /// <para>
        /// The Path can be set by passing the path string into the DestinationPath constructor,
        /// or alternatively using the <see cref="Add(string)">Add methods</see>.
        /// </para>
        /// </remarks>
        public String Path
        {
            get
            {
                // Every destination is written as "address:port" with the default port filled in.
                // "ALL" becomes "ALL:5044", and "a, b:2000" becomes "a:5044, b:2000". An empty
                // list gives "".
                StringBuilder destinationPath = new StringBuilder();
                String delimiter = String.Empty;
                foreach(Destination destination in m_destinations)
                {
                    destinationPath.Append(delimiter);
                    destinationPath.Append(destination.ToString());
                    delimiter = DestinationPath.c_destinationDelimiter + " ";
                }
                return destinationPath.ToString();
            }
        }

        /// <summary>
        /// Gets individual destinations that are in the Path.
        /// </summary>
        /// <returns>
        /// Returns array of <see cref="Destination"/> objects parsed 
        /// from the Path string.
        /// </returns>
        public Destination[] Destinations { get { return m_destinations.ToArray(); } }

        /// <summary>
        /// Add a destination
        /// </summary>
        /// <param name="destinationString">
        /// String with destinations (see Path property)
        /// </param>
        public void Add(string destinationString)
        {
            // Entries are split on commas and trimmed. An empty entry, from "" or a trailing
            // comma, becomes "" and makes Destination throw. Entries before the bad one stay in
            // the list. A null string throws NullReferenceException.
            string[] destinations = destinationString.Split(DestinationPath.c_destinationDelimiter);
            foreach (string destination in destinations)
            {
                Destination dest = new Destination(destination.Trim());
                m_destinations.Add(dest);
            }
        }

        /// <summary>
        /// Add a destination by address and port
        /// </summary>
        /// <param name="address">
        /// Address of a destination, can be "ALL", a unicast address, or a multicast address
        /// </param>
        /// <param name="port">
        /// Port of a destination
        /// </param>
        public void Add(string address, int port)
        {
            // Neither the address nor the port is parsed or checked here.
            Destination destination = new Destination(address, port);
            m_destinations.Add(destination);
        }

        /// <summary>
        /// Clears all destinations in the list.
        /// </summary>
        public void Clear()
        {
            m_destinations.Clear();
        }

        /// <summary>
        /// Makes a copy of a DestinationPath.
        /// </summary>
        /// <returns>
        /// A copy of the Destination Path
        /// </returns>
        public DestinationPath Clone()
        {
            // Builds new Destination objects, so the clone shares no entries with this path.
            DestinationPath newDestinationPath = new DestinationPath();
            foreach( Destination destination in this.Destinations )
            {   
                newDestinationPath.Add(destination.Address, destination.Port);
            }
            return newDestinationPath;
        }
        

        /// <summary>
        /// Returns a string representation of the DestinationPath.
        /// </summary>
        /// <returns>
        /// String, comma delimited.
        /// </returns>
        public override String ToString()
        {
            return this.Path;
        }

    }

    /// <summary>
    /// Single destination for use in <see cref="DestinationPath">Destination Path</see>.
    /// (See LXI 1.4 Signaling Section 3.7.1)
    /// </summary>
    public class Destination
    {
        const char c_portDelimiter = ':';

        private string   m_address;
        private int  m_port;

        /// <summary>
        /// Constructor, takes destination string ("[Address:Port]")
        /// </summary>
        /// <param name="destinationString">
        /// String of destination
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Argument exception when the destination string is invalid.
        /// </exception>
        public Destination(string destinationString)
        {
            // Every parse failure reaches the caller as ArgumentException, including
            // FormatException and OverflowException from int.Parse.
            try
            {
                ParseDestination(destinationString);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid destinationString", ex);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="address">
        /// Address component of the destination, for example: "192.168.1.1" or "ALL".
        /// </param>
        /// <param name="port">
        /// Port component of the destination, 1-65535.
        /// </param>
        public Destination(string address, int port)
        {
            // Values are stored as given, with no range or format check.
            m_address = address;
            m_port = port;
        }

        /// <summary>
        /// Get the address of the destination, for example "192.168.1.1", "ALL", or "224.0.23.159".
        /// </summary>
        public string Address
        {
            get
            {
                return m_address;
            }
        }

        /// <summary>
        /// Get the port of the destination, 1-65535.
        /// </summary>
        public int Port
        {
            get
            {
                return m_port;
            }
        }

        /// <summary>
        /// Returns the string representation of the destination, delimited by ":".
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The port is always written, even when it was defaulted. This text is the key for
            // sockets and for path comparison.
            return m_address + c_portDelimiter.ToString() +  m_port.ToString();
        }

        private void ParseDestination(string destinationString)
        {
            // A whitespace-only entry arrives here as "" after Trim in Add.
            if ( (destinationString == null) || (destinationString.Length == 0) )
            {
                throw new ArgumentException("'destinationString' parameter cannot be null.");
            }

            if (destinationString.IndexOf( c_portDelimiter ) > 0 )
            {
                m_address = destinationString.Substring( 0, destinationString.IndexOf( c_portDelimiter ) );
                m_port = int.Parse( destinationString.Substring( destinationString.IndexOf( c_portDelimiter ) + 1, destinationString.Length - (destinationString.IndexOf( c_portDelimiter ) + 1))  );
            }
            else
            {
                m_address = destinationString;
                m_port = DestinationPath.LxiPort;
            }
        }

    }
}
