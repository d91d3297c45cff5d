/*
 * Names the supported modem models by fixed code, with None as 0.
 */
namespace Velbero.FT.Manager.Configuration.Modem
{
	public enum Model : int
	{
		None										= 0,
		RTComUniversal								= 1,
		Spectra2400									= 2,
		Spectra2420									= 3,
		TDC55										= 4
	}
}
