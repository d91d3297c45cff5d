using System;

namespace Velbero.FT.Transmitters
{
	/// <summary>
	/// Registers polled by the MODBUS master: [0] 0xCC, [1..2] transmitter id UInt16 big-endian,
	/// [3] function code, [4] N register bytes, [5..4+N] the registers as received (big-endian),
	/// then CRC16 lo, hi over bytes 0..4+N.
	/// </summary>
	public class MODBUSTransmitter : Transmitter, IDisposable
	{
		public byte[] RegisterData;

		public MODBUSTransmitter(byte[] data)
		{
			Type = TransmitterType.MODBUS;
			Address = (data[1] << 8) | data[2];
			Time = DateTime.UtcNow;

			RegisterData = new byte[data[4]];
			Array.Copy(data, 5, RegisterData, 0, RegisterData.Length);
		}

		public void Dispose()
		{
			RegisterData = null;
		}
	}
}
