using System;

namespace Velbero.MODBUS
{
	/// <summary>
	/// Converts between values and MODBUS register bytes, which are high byte first. The Reverse
	/// readers take 32-bit values whose low register comes first (word order CDAB).
	/// </summary>
	public class BigEndian
	{
		public static byte[] ConvertToByteArray(short val)
		{
			return new byte[] { (byte)(val >> 8), (byte)val };
		}

		/// <summary>
		/// Gives the 4 bytes of the IEEE 754 single, high byte first.
		/// </summary>
		public static byte[] ConvertToByteArray(float val)
		{
			int bits = BitConverter.ToInt32(BitConverter.GetBytes(val), 0);

			return new byte[] { (byte)(bits >> 24), (byte)(bits >> 16), (byte)(bits >> 8), (byte)bits };
		}

		public static short ConvertToInt16(byte[] bytes)
		{
			return (short)((bytes[0] << 8) | bytes[1]);
		}

		public static ushort ConvertToUInt16(byte[] bytes)
		{
			return (ushort)((bytes[0] << 8) | bytes[1]);
		}

		public static int ConvertToInt32(byte[] bytes)
		{
			return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
		}

		public static float ConvertToIEEEFloat(byte[] bytes)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(ConvertToInt32(bytes)), 0);
		}

		public static int ConvertToInt32Reverse(byte[] bytes)
		{
			return ConvertToInt32(SwapRegisters(bytes));
		}

		public static uint ConvertToUInt32Reverse(byte[] bytes)
		{
			return (uint)ConvertToInt32(SwapRegisters(bytes));
		}

		public static float ConvertToIEEEFloatReverse(byte[] bytes)
		{
			return ConvertToIEEEFloat(SwapRegisters(bytes));
		}

		private static byte[] SwapRegisters(byte[] bytes)
		{
			return new byte[] { bytes[2], bytes[3], bytes[0], bytes[1] };
		}
	}
}
