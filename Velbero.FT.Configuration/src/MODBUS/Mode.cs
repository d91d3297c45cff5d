namespace Velbero.FT.MODBUS
{
	/// <summary>
	/// MODBUS working modes.
	/// </summary>
	public enum Mode
	{
		/// <summary>
		/// MODBUS is disabled.
		/// </summary>
		None = 0,

		/// <summary>
		/// MODBUS can respond to both slave and master functions.
		/// </summary>
		Combined = 1,

		/// <summary>
		/// MODBUS responds as a slave device.
		/// </summary>
		Slave = 2,

		/// <summary>
		/// MODBUS responds as a master device.
		/// </summary>
		Master = 3
	}
}
