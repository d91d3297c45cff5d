using System;
using Velbero.MODBUS.Serial;

namespace Velbero.MODBUS
{
	/// <summary>
	/// Serial and register settings of the MODBUS slave and master. No contrlparam.txt key sets
	/// them, so these defaults are the settings: RTU on COM5 at 9600 8N1, slave address 1,
	/// 16-bit registers, master poll every 10 s.
	/// </summary>
	public class MODBUSConfigurator
	{
		public static int		BaudRate = 9600;
		public static int		COMPort = 5;
		public static int		Databits = 8;
		public static Parity	Parity = Parity.None;
		public static StopBits	StopBits = StopBits.One;
		public static bool		Is16Bit = true;
		public static bool		Is32Bit = false;
		public static short		SlaveAddress = 1;
		public static Protocol	Protocol = Protocol.MODBUS;
		/// <summary>
		/// Seconds between two polls of the master.
		/// </summary>
		public static int		PollRate = 10;
	}
}
