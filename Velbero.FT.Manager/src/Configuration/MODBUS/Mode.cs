/*
 * Names the MODBUS roles by fixed code, with None as 0.
 */
namespace Velbero.FT.Manager.Configuration.MODBUS
{
	public enum Mode : int
	{
		None										= 0,
		Combined									= 1,
		Slave										= 2,
		Master										= 3
	}
}
