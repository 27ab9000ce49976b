namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// The string representation of LXI events.  From the LXI spec.  Note all
	/// messages are 7 chars encoded using UTF-8.
	/// </summary>
	public static class LxiEventId
	{
		/// <summary>
		/// The connection established event message.  Occurs on transition 
		/// from link down to link up state.
		/// </summary>
		public const string LAN0 = "LAN0";

		/// <summary>
		/// The incompatible configuration event message.  Any configuration
		/// required to communicate with the system is not valid.
		/// </summary>
		public const string LAN1 = "LAN1";

		/// <summary>
		/// The loss of synchronization event message.
		/// </summary>
		public const string LAN2 = "LAN2";

		/// <summary>
		/// These identifiers are all four characters long, but LXIERROR has eight and ALL has
		/// three.
		/// </summary>
		public const string LAN3 = "LAN3";

		public const string LAN4 = "LAN4";

		public const string LAN5 = "LAN5";

		public const string LAN6 = "LAN6";

		public const string LAN7 = "LAN7";

		public const string LXIERROR = "LXIERROR";

        /// <summary>
        /// Unlike the others, this value is mixed case.
        /// </summary>
        public const string ALL = "All";
    }
}
