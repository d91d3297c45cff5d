/*
 * Declares unit enumerations for temperature, pressure, volume and volume flow, plus a rate period
 * type whose underlying integer values are durations in seconds.
 */
namespace Velbero.FT.Units.Types
{

	/// <summary>
	/// Each value is the number of seconds in the period, e.g. day is 86400 = 24 × 3600.
	/// </summary>
	public enum RatePeriod : int
    { 
		second=1,
		hour=3600,
		day=86400
    };

	public enum Temperature
	{
		Celsius,
		Farenheit,
		Kelvin,
		Rankine
	};

	public enum Pressure
	{
		atm,
		bar,
		Pa,
		KPa,
		psi
	};

	public enum Volume
	{
		bbl,
		cf,
		ccf,
		mcf,
		mmcf,
		m3,
		mm3,
		mmm3,
		gal
	};

	/// <summary>
	/// Combines units of volume with the time based rate period
	/// </summary>
	public enum VolumeFlow
	{
		bblps,
		bblph,
		bblpd,
		m3ps,
		m3ph,
		m3pd,
		mm3ps,
		mm3ph,
		mm3pd,
		mmm3ps,
		mmm3ph,
		mmm3pd,
		cfps,
		cfph,
		cfpd,
		ccfps,
		ccfph,
		ccfpd,
		mcfps,
		mcfph,
		mcfpd,
		mmcfps,
		mmcfph,
		mmcfpd
	};

}
