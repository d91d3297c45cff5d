using System;
using Velbero.RTComCRC;

namespace Velbero.MODBUS
{
	/// <summary>
	/// A read request from a MODBUS RTU master:
	/// [slave][function][start hi][start lo][count hi][count lo][CRC lo][CRC hi].
	/// </summary>
	public class MODBUSFunctionRequest
	{
		#region Member Variables

		/// <summary>
		/// True for an 8-byte frame whose CRC matches.
		/// </summary>
		public bool				IsValidRequest;
		public MODBUSFunction	Function;
		public short			SlaveAddress;
		/// <summary>
		/// Unsigned, so a full address such as 40001 comes through as sent.
		/// </summary>
		public int				StartRegister;
		public short			RegisterCount;
		#endregion

		#region Constructor

		public MODBUSFunctionRequest(byte[] frame)
		{
			if(frame == null || frame.Length != 8)
			{
				return;
			}

			SlaveAddress = frame[0];
			Function = (MODBUSFunction)frame[1];
			StartRegister = (frame[2] << 8) | frame[3];
			RegisterCount = (short)((frame[4] << 8) | frame[5]);
			IsValidRequest = HasValidCRC(frame);
		}

		/// <summary>
		/// A request known only by its function, with no frame data.
		/// </summary>
		public MODBUSFunctionRequest(MODBUSFunction func, short slaveAddress)
		{
			Function = func;
			SlaveAddress = slaveAddress;
			IsValidRequest = true;
		}
		#endregion

		#region CRC

		/// <summary>
		/// True when the last two bytes are the CRC-16 (low byte first) of the bytes before them.
		/// </summary>
		public static bool HasValidCRC(byte[] frame)
		{
			byte lo = 0, hi = 0;
			byte[] body = new byte[frame.Length - 2];

			Array.Copy(frame, 0, body, 0, body.Length);
			CRC16.GetCRC16(body, ref lo, ref hi);

			return (lo == frame[frame.Length - 2]) && (hi == frame[frame.Length - 1]);
		}

		/// <summary>
		/// Returns body followed by its CRC-16, low byte first.
		/// </summary>
		public static byte[] AppendCRC(byte[] body)
		{
			byte lo = 0, hi = 0;
			byte[] frame = new byte[body.Length + 2];

			CRC16.GetCRC16(body, ref lo, ref hi);
			Array.Copy(body, 0, frame, 0, body.Length);
			frame[body.Length] = lo;
			frame[body.Length + 1] = hi;

			return frame;
		}
		#endregion
	}
}
