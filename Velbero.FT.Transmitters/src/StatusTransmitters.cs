using System;

namespace Velbero.FT.Transmitters
{
	/// <summary>
	/// Status frame, 14 bytes: header with code 0xCF (RSSI), [10..13] Int32 value. Any other
	/// code or length throws.
	/// </summary>
	public class StatusTransmitter : Transmitter
	{
		protected const int FrameLength = HeaderLength + 4;

		protected StatusTransmitter(int address) : base(address, TransmitterType.RSSI)
		{
		}

		public StatusTransmitter(byte[] data) : base(data)
		{
			if (data.Length != FrameLength || Type != TransmitterType.RSSI)
				throw new ArgumentException("Malformed status transmitter frame");
		}
	}

	public class RSSITransmitter : StatusTransmitter
	{
		public int RSSI;

		public RSSITransmitter(int serialNo, int rssi) : base(serialNo)
		{
			RSSI = rssi;
		}

		public RSSITransmitter(byte[] data) : base(data)
		{
			RSSI = BitConverter.ToInt32(data, 10);
		}

		public byte[] ToBytes()
		{
			return ToFrame(BitConverter.GetBytes(RSSI));
		}
	}
}
