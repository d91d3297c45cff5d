using System;

namespace Velbero.FT.Modem
{
	#region Receive and Transmit

	/// <summary>
	/// Raised just before and just after each packet the modem reads or writes (the modem LED).
	/// </summary>
	public delegate void BeginDataReceiveEventHandler(object sender, EventArgs e);

	public delegate void EndDataReceiveEventHandler(object sender, EventArgs e);

	public delegate void BeginDataTransmitEventHandler(object sender, EventArgs e);

	public delegate void EndDataTransmitEventHandler(object sender, EventArgs e);

	public delegate void ReadyToTransmitEventHandler(object sender, EventArgs e);

	public delegate void ConnectionConfirmationSentEventHandler(object sender, EventArgs e);

	public delegate void ResetModemEventHandler(object sender, EventArgs e);

	#endregion

	#region SignalStrengthEventHandler

	public delegate void SignalStrengthEventHandler(object sender, SignalStrengthEventArgs e);

	/// <summary>
	/// Carries the received signal strength the modem reported.
	/// </summary>
	public class SignalStrengthEventArgs : EventArgs
	{
		public int RSSI;

		public SignalStrengthEventArgs(int rssi)
		{
			this.RSSI = rssi;
		}
	}

	#endregion
}
