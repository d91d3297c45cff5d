/*
 * Names the external serial devices by fixed code; 0 means none.
 */
namespace Velbero.FT.Manager.Configuration.External.Drivers.Serial
{
	public enum Device : int
	{
		None										= 0,
		MSRX2										= 1
	}
}
