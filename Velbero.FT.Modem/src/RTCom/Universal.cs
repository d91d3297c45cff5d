using System;

namespace Velbero.FT.Modem.RTCom
{
	/// <summary>
	/// The RTCom Universal radio receiver, which passes the readings of the wireless transmitters
	/// to the FT on COM1 at 9600 baud, 8N1. Each reading is raised as TransmitterDataReceived with
	/// its header byte as the transmitter type, on the receive thread.
	/// </summary>
	public class Universal : SerialLink
	{
		public event TransmitterDataEventHandler TransmitterDataReceived;

		public Universal()
		{
			COMPort = 1;
			BaudRate = 9600;
		}

		protected override void OnPacketReceived(byte[] packet)
		{
			OnTransmitterDataReceived(new TransmitterDataEventArgs(packet[0], packet));
		}

		protected virtual void OnTransmitterDataReceived(TransmitterDataEventArgs e)
		{
			if (TransmitterDataReceived != null)
				TransmitterDataReceived(this, e);
		}
	}
}
