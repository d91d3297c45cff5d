using System;

namespace Velbero.RTComCRC
{
	/// <summary>
	/// CRC-16/MODBUS (reflected polynomial 0xA001, initial value 0xFFFF, no final xor), shared by
	/// the RTCom links, the FT Configuration Server and MODBUS RTU frames.
	/// </summary>
	public class CRC16
	{
		/// <summary>
		/// Calculates the checksum of every byte of data; lo and hi receive the low and the high
		/// byte, in the order they are sent.
		/// </summary>
		public static void GetCRC16(byte[] data, ref byte lo, ref byte hi)
		{
			ushort crc = 0xFFFF;

			for (int i = 0; i < data.Length; i++)
			{
				crc ^= data[i];

				for (int bit = 0; bit < 8; bit++)
				{
					if ((crc & 0x0001) != 0)
						crc = (ushort)((crc >> 1) ^ 0xA001);
					else
						crc = (ushort)(crc >> 1);
				}
			}

			lo = (byte)(crc & 0xFF);
			hi = (byte)(crc >> 8);
		}
	}
}
