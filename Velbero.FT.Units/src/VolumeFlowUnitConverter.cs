/*
 * Converts volume flow rates by splitting each VolumeFlow value into a volume unit and a
 * RatePeriod. Convert decodes the source, DestructRate decodes the target, and ConvertRate
 * converts the amount with a shared VolumeUnitConverter and then rescales it for the change of
 * period. Symbols such as "m3/h" are mapped to VolumeFlow values through a table the constructor
 * fills. Unknown source or target flows, and any exception raised during the volume step, come
 * back as float.NaN.
 */
using System;
using System.Collections;
using Velbero.FT.Units.Types;

namespace Velbero.FT.Units
{
	internal class VolumeFlowUnitConverter
	{
		#region privates
		/// <summary>
		/// Static, so one volume converter is created when this type is first used and is shared by
		/// every instance; it is a different object from the one UnitsConverter holds.
		/// </summary>
		private static VolumeUnitConverter mVolume = new VolumeUnitConverter();
		/// <summary>
		/// Keys are exact, case-sensitive symbols built from a volume unit, a slash, and s, h or d
		/// for second, hour or day.
		/// </summary>
		private Hashtable mUnits;
		#endregion
		public VolumeFlowUnitConverter()
		{
			PopulateUnitsHashTable();
		}
		/// <summary>
		/// An unlisted symbol reads back as null, and the cast of null to VolumeFlow throws; a null
		/// symbol throws from the Hashtable.
		/// </summary>
		public VolumeFlow GetVolumeFlowUnitFromSymbol(string symbol)
		{
			return (VolumeFlow)mUnits[symbol];
		}
		/// <summary>
		/// Only the source is decoded here; the target passes through unchanged so DestructRate can
		/// decode it in turn.
		/// </summary>
		public float Convert(float val, VolumeFlow from, VolumeFlow to)
		{
			switch (from)
			{
				// Example: m3/h to bbl/d goes to DestructRate(val, m3, hour, bblpd) and from there
				// to ConvertRate(val, m3, hour, bbl, day).
				case VolumeFlow.bblps: return this.DestructRate(val, Volume.bbl,  RatePeriod.second, to);
				case VolumeFlow.bblph: return this.DestructRate(val, Volume.bbl,  RatePeriod.hour, to);
				case VolumeFlow.bblpd: return this.DestructRate(val, Volume.bbl,  RatePeriod.day, to);
				case VolumeFlow.m3ps: return this.DestructRate(val, Volume.m3,    RatePeriod.second, to);
				case VolumeFlow.m3ph: return this.DestructRate(val, Volume.m3,    RatePeriod.hour, to);
				case VolumeFlow.m3pd: return this.DestructRate(val, Volume.m3,    RatePeriod.day, to);
				case VolumeFlow.mm3ps: return this.DestructRate(val, Volume.mm3,   RatePeriod.second, to);
				case VolumeFlow.mm3ph: return this.DestructRate(val, Volume.mm3,   RatePeriod.hour, to);
				case VolumeFlow.mm3pd: return this.DestructRate(val, Volume.mm3,   RatePeriod.day, to);
				case VolumeFlow.mmm3ps: return this.DestructRate(val, Volume.mmm3,  RatePeriod.second, to);
				case VolumeFlow.mmm3ph: return this.DestructRate(val, Volume.mmm3,  RatePeriod.hour, to);
				case VolumeFlow.mmm3pd: return this.DestructRate(val, Volume.mmm3,  RatePeriod.day, to);
				case VolumeFlow.cfps: return this.DestructRate(val, Volume.cf,    RatePeriod.second, to);
				case VolumeFlow.cfph: return this.DestructRate(val, Volume.cf,    RatePeriod.hour, to);
				case VolumeFlow.cfpd: return this.DestructRate(val, Volume.cf,    RatePeriod.day, to);
				case VolumeFlow.ccfps: return this.DestructRate(val, Volume.ccf,   RatePeriod.second, to);
				case VolumeFlow.ccfph: return this.DestructRate(val, Volume.ccf,   RatePeriod.hour, to);
				case VolumeFlow.ccfpd: return this.DestructRate(val, Volume.ccf,   RatePeriod.day, to);
				case VolumeFlow.mcfps: return this.DestructRate(val, Volume.mcf,   RatePeriod.second, to);
				case VolumeFlow.mcfph: return this.DestructRate(val, Volume.mcf,   RatePeriod.hour, to);
				case VolumeFlow.mcfpd: return this.DestructRate(val, Volume.mcf,   RatePeriod.day, to);
				case VolumeFlow.mmcfps: return this.DestructRate(val, Volume.mmcf,  RatePeriod.second, to);
				case VolumeFlow.mmcfph: return this.DestructRate(val, Volume.mmcf,  RatePeriod.hour, to);
				case VolumeFlow.mmcfpd: return this.DestructRate(val, Volume.mmcf,  RatePeriod.day, to);
				default: return float.NaN;
			}
		}
		/// <summary>
		/// Decodes the target flow into its volume unit and period, so ConvertRate receives both
		/// halves of both units; its 24 cases mirror the 24 in Convert and the 24 symbols in the
		/// table.
		/// </summary>
		private float DestructRate(float val, Volume from, RatePeriod rate, VolumeFlow to)
		{
			switch (to)
			{
				case VolumeFlow.bblps: return this.ConvertRate(val, from, rate, Volume.bbl,  RatePeriod.second);
				case VolumeFlow.bblph: return this.ConvertRate(val, from, rate, Volume.bbl,  RatePeriod.hour);
				case VolumeFlow.bblpd: return this.ConvertRate(val, from, rate, Volume.bbl,  RatePeriod.day);
				case VolumeFlow.m3ps: return this.ConvertRate(val, from, rate, Volume.m3,    RatePeriod.second);
				case VolumeFlow.m3ph: return this.ConvertRate(val, from, rate, Volume.m3,    RatePeriod.hour);
				case VolumeFlow.m3pd: return this.ConvertRate(val, from, rate, Volume.m3,    RatePeriod.day);
				case VolumeFlow.mm3ps: return this.ConvertRate(val, from, rate, Volume.mm3,   RatePeriod.second);
				case VolumeFlow.mm3ph: return this.ConvertRate(val, from, rate, Volume.mm3,   RatePeriod.hour);
				case VolumeFlow.mm3pd: return this.ConvertRate(val, from, rate, Volume.mm3,   RatePeriod.day);
				case VolumeFlow.mmm3ps: return this.ConvertRate(val, from, rate, Volume.mmm3,  RatePeriod.second);
				case VolumeFlow.mmm3ph: return this.ConvertRate(val, from, rate, Volume.mmm3,  RatePeriod.hour);
				case VolumeFlow.mmm3pd: return this.ConvertRate(val, from, rate, Volume.mmm3,  RatePeriod.day);
				case VolumeFlow.cfps: return this.ConvertRate(val, from, rate, Volume.cf,    RatePeriod.second);
				case VolumeFlow.cfph: return this.ConvertRate(val, from, rate, Volume.cf,    RatePeriod.hour);
				case VolumeFlow.cfpd: return this.ConvertRate(val, from, rate, Volume.cf,    RatePeriod.day);
				case VolumeFlow.ccfps: return this.ConvertRate(val, from, rate, Volume.ccf,   RatePeriod.second);
				case VolumeFlow.ccfph: return this.ConvertRate(val, from, rate, Volume.ccf,   RatePeriod.hour);
				case VolumeFlow.ccfpd: return this.ConvertRate(val, from, rate, Volume.ccf,   RatePeriod.day);
				case VolumeFlow.mcfps: return this.ConvertRate(val, from, rate, Volume.mcf,   RatePeriod.second);
				case VolumeFlow.mcfph: return this.ConvertRate(val, from, rate, Volume.mcf,   RatePeriod.hour);
				case VolumeFlow.mcfpd: return this.ConvertRate(val, from, rate, Volume.mcf,   RatePeriod.day);
				case VolumeFlow.mmcfps: return this.ConvertRate(val, from, rate, Volume.mmcf,  RatePeriod.second);
				case VolumeFlow.mmcfph: return this.ConvertRate(val, from, rate, Volume.mmcf,  RatePeriod.hour);
				case VolumeFlow.mmcfpd: return this.ConvertRate(val, from, rate, Volume.mmcf,  RatePeriod.day);
				default: return float.NaN;
			}
		}
		/// <summary>
		/// The volume is converted first at the source period, then multiplied by the integer value
		/// of the target period over that of the source period; equal periods skip the scaling, so
		/// a pure volume change returns the converter result as is.
		/// </summary>
		private float ConvertRate(float val, Volume from, RatePeriod fromrate, Volume to, RatePeriod torate)
		{
			try
			{
				float v = mVolume.Convert(val, from, to);
				if (fromrate == torate) return v;
				// The period ratio is taken in floating point, so a longer period to a shorter one
				// (per hour to per second) scales down instead of truncating to 0.
				return (float)(v*((double)(int)torate/(int)fromrate));
			}
			catch 
			{
				// Any exception from the volume converter becomes NaN here, matching the NaN that
				// unknown units give elsewhere in this class.
				return float.NaN;
			}
		}
		/// <summary>
		/// As in the pressure and temperature converters, a duplicate key would make Add throw, and
		/// the empty catch would leave the rest of the table unfilled.
		/// </summary>
		private void PopulateUnitsHashTable()
		{
			try
			{
				mUnits = new Hashtable();
				mUnits.Add("bbl/s", VolumeFlow.bblps);
				mUnits.Add("bbl/h",  VolumeFlow.bblph);
				mUnits.Add("bbl/d",  VolumeFlow.bblpd);
				mUnits.Add("m3/s", VolumeFlow.m3ps);
				mUnits.Add("m3/h",  VolumeFlow.m3ph);
				mUnits.Add("m3/d",  VolumeFlow.m3pd);
				mUnits.Add("mm3/s", VolumeFlow.mm3ps);
				mUnits.Add("mm3/h",  VolumeFlow.mm3ph);
				mUnits.Add("mm3/d",  VolumeFlow.mm3pd);
				mUnits.Add("mmm3/s", VolumeFlow.mmm3ps);
				mUnits.Add("mmm3/h",  VolumeFlow.mmm3ph);
				mUnits.Add("mmm3/d",  VolumeFlow.mmm3pd);
				mUnits.Add("cf/s", VolumeFlow.cfps);
				mUnits.Add("cf/h",  VolumeFlow.cfph);
				mUnits.Add("cf/d",  VolumeFlow.cfpd);
				mUnits.Add("ccf/s", VolumeFlow.ccfps);
				mUnits.Add("ccf/h",  VolumeFlow.ccfph);
				mUnits.Add("ccf/d",  VolumeFlow.ccfpd);
				mUnits.Add("mcf/s", VolumeFlow.mcfps);
				mUnits.Add("mcf/h",  VolumeFlow.mcfph);
				mUnits.Add("mcf/d",  VolumeFlow.mcfpd);
				mUnits.Add("mmcf/s", VolumeFlow.mmcfps);
				mUnits.Add("mmcf/h",  VolumeFlow.mmcfph);
				mUnits.Add("mmcf/d",  VolumeFlow.mmcfpd);
			}
			catch 
			{
			}
		}

	}
}
