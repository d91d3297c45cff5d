namespace Velbero.MODBUS.Serial
{
	public enum Parity
	{
		None,
		Odd,
		Even
	}

	public enum StopBits
	{
		One,
		Two
	}
}
