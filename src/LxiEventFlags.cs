using System;
using System.Net.Sockets;
using Agilent.TMFramework.Lxi.Timing;
using Microsoft.Win32;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// Event sent for a message that LXI listeners acknowledge.
	/// </summary>
	public delegate void LxiMessageArrivedEventHandler(
		object sender,
		LxiMessageArrivedEventArgs args);

	/// <summary>
	/// Flags for the type of LxiEventMessage
	/// </summary>
	[Flags]
	public enum LxiEventFlags
	{
		/// <summary>
		/// No flags set
		/// </summary>
		None = 0,

		/// <summary>
		/// Error has occurred on instrument
		/// </summary>
		Error = 1,

		/// <summary>
		/// Acknowledgement is a retransmission
		/// </summary>
		Retransmission = 2,

		/// <summary>
		/// Hardware should check the LXI HwSlope message for configuration information
		/// </summary>
		HWSlope = 4,

		/// <summary>
		/// Acknowledgement sent as a response to requested.
		/// </summary>
		Acknowledgement = 8,

		/// <summary>
		/// Device is not maintaining state.
		/// </summary>
		Stateless = 16
	}
}
