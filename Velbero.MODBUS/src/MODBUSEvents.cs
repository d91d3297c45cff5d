using System;

namespace Velbero.MODBUS
{
	public delegate void MODBUSRequestEventHandler(object sender, MODBUSRequestEventArgs e);

	public delegate void MODBUSRequestInvalidCRCEventHandler(object sender, EventArgs e);

	public delegate void MODBUSTransmitterDataAvailableEventHandler(object sender, MODBUSTransmitterDataAvailableEventArgs e);

	public class MODBUSRequestEventArgs : EventArgs
	{
		public MODBUSFunctionRequest MODBUSRequest;

		public MODBUSRequestEventArgs(MODBUSFunctionRequest request)
		{
			MODBUSRequest = request;
		}
	}

	/// <summary>
	/// Carries a type-204 MODBUS reading: [0]=0xCC, [1..2] transmitter id (big-endian),
	/// [3] function, [4] byte count N, [5..4+N] register bytes, then the CRC low and high byte.
	/// </summary>
	public class MODBUSTransmitterDataAvailableEventArgs : EventArgs
	{
		public byte[] TransmitterData;

		public MODBUSTransmitterDataAvailableEventArgs(byte[] data)
		{
			TransmitterData = data;
		}
	}
}
