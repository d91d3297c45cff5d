using System;

namespace Velbero.MODBUS
{
	/// <summary>
	/// The reply to a register read: [slave][function][byte count][register bytes][CRC lo][CRC hi].
	/// </summary>
	public class MODBUSFunctionResponse
	{
		protected byte[] mBody;

		/// <param name="registers">The register bytes as stored, two per register, high byte first</param>
		public MODBUSFunctionResponse(short slaveAddress, MODBUSFunction func, byte[] registers)
		{
			mBody = new byte[3 + registers.Length];
			mBody[0] = (byte)slaveAddress;
			mBody[1] = (byte)func;
			mBody[2] = (byte)registers.Length;
			Array.Copy(registers, 0, mBody, 3, registers.Length);
		}

		protected MODBUSFunctionResponse(byte[] body)
		{
			mBody = body;
		}

		/// <summary>
		/// Returns the whole frame as it goes on the wire, CRC included.
		/// </summary>
		public byte[] GetFormattedResponse()
		{
			return MODBUSFunctionRequest.AppendCRC(mBody);
		}
	}

	/// <summary>
	/// An exception reply: [slave][function | 0x80][exception code][CRC lo][CRC hi].
	/// </summary>
	public class MODBUSFunctionExceptionResponse : MODBUSFunctionResponse
	{
		public MODBUSFunctionExceptionResponse(short slaveAddress, MODBUSFunction func, MODBUSException code)
			: base(new byte[] { (byte)slaveAddress, (byte)((int)func | 0x80), (byte)code })
		{
		}
	}
}
