/*
 * Converts float volumes between the Volume enum units. Convert dispatches on the source unit.
 * Scaled multiples of cubic feet or cubic metres are first multiplied back to that base. One of
 * four per-base helpers then applies a fixed factor for the target unit. Separately, a Hashtable
 * built in the constructor maps symbol strings to Volume values for GetVolumeUnitFromSymbol.
 */
using System;
using System.Collections;


namespace Velbero.FT.Units
{
	/// <summary>
	/// Converts between the different kinds of acceps for the same type of units
	/// </summary>
	internal class VolumeUnitConverter
	{

		// create a volume units hashtable to store units and symbols
		Hashtable mUnits;

		public VolumeUnitConverter()
		{
			PopulateUnitsHashTable();
		}

		/// <summary>
		/// An unknown symbol makes the indexer return null, and unboxing null to the enum throws
		/// NullReferenceException; matching is case-sensitive.
		/// </summary>
		public Types.Volume GetVolumeUnitFromSymbol(string symbol)
		{
			return (Types.Volume)mUnits[symbol];
		}

		public float Convert(float val, Types.Volume from, Types.Volume to)
		{
			switch (from)
			{
				case Types.Volume.bbl:
					return ConvertFromBarrels(val, to);
				case Types.Volume.cf:
					return ConvertFromCubicFeet(val, to);
				case Types.Volume.ccf:
					// Rescaled to cubic feet before the target factor, e.g. 2 mcf becomes 2000 cf
					// and then 2000 × 0.178107 ≈ 356.2 bbl.
					return ConvertFromCubicFeet(val * (float)100, to);
				case Types.Volume.mcf:
					return ConvertFromCubicFeet(val * (float)1000, to);
				case Types.Volume.mmcf:
					return ConvertFromCubicFeet(val * (float)1000000, to);
				case Types.Volume.m3:
					return ConvertFromCubicMetres(val, to);
				case Types.Volume.mm3:
					// mm3 and mmm3 are brought to m3 by multiplying by 1000 and 1000000, the same
					// scale ConvertFromCubicMetres divides by for those targets.
					return ConvertFromCubicMetres(val * 1000, to);
				case Types.Volume.mmm3:
					return ConvertFromCubicMetres(val * 1000000, to);
				case Types.Volume.gal:
					return ConvertFromUSGallons(val, to);
				// Every declared member has a case, so this is reached only for a cast integer
				// outside the enum; NaN is returned instead of throwing.
				default:
					return float.NaN;
			}
		}

		private float ConvertFromBarrels(float val, Types.Volume to)
		{
			switch (to)
			{
				case Types.Volume.bbl:
					return val;
				case Types.Volume.cf:
					// Factors are rounded float constants, so a round trip bbl→cf→bbl multiplies
					// by 5.61458 × 0.178107 ≈ 0.999996 rather than exactly 1.
					return val * (float)5.61458;
				case Types.Volume.ccf:
					return val * (float)0.056145802;
				case Types.Volume.mcf:
					return val * (float)0.00561458;
				case Types.Volume.mmcf:
					return val * (float)0.00000561458;
				case Types.Volume.m3:
					return val * (float)0.158987;
				case Types.Volume.mm3:
					return val * (float)(0.000158987);
				case Types.Volume.mmm3:
					return val * (float)(0.000000158987);
				case Types.Volume.gal:
					return val * (float)42;
				default:
					return float.NaN;
			}
		}

		private float ConvertFromCubicFeet(float val, Types.Volume to)
		{
			switch (to)
			{
				case Types.Volume.bbl:
					return val * (float)0.178107;
				case Types.Volume.cf:
					return val;
				case Types.Volume.ccf:
					// Dividing by powers of ten inverts the multipliers in Convert, so 100 cf to
					// ccf gives 1.
					return val / 100.0f;
				case Types.Volume.mcf:
					return val / 1000.0f;
				case Types.Volume.mmcf:
					return val / 1000000.0f;
				case Types.Volume.m3:
					return val * (float)0.0283168;
				case Types.Volume.mm3:
					return val * (float)0.0000283168;
				case Types.Volume.mmm3:
					return val * (float)(0.0000000283168);
				case Types.Volume.gal:
					return val * (float)7.48051948;
				default:
					return float.NaN;
			}
		}

		private float ConvertFromCubicMetres(float val, Types.Volume to)
		{
			switch (to)
			{
				case Types.Volume.bbl:
					return val * (float)6.28981;
				case Types.Volume.cf:
					return val * (float)35.3146667;
				case Types.Volume.ccf:
					return val * (float)(0.35314667);
				case Types.Volume.mcf:
					return val * (float)0.035314668;
				case Types.Volume.mmcf:
					return val * (float)0.000035314668;
				case Types.Volume.m3:
					return val;
				case Types.Volume.mm3:
					return val / 1000f;
				case Types.Volume.mmm3:
					return val / 1000000f;
				case Types.Volume.gal:
					return val * (float)264.172;
				default:
					return float.NaN;
			}
		}

		private float ConvertFromUSGallons(float val, Types.Volume to)
		{
			switch (to)
			{
				case Types.Volume.bbl:
					// Like the other helpers, each factor is the reciprocal of the matching
					// from-unit factor, to a few digits only.
					return val * (float)0.023809;
				case Types.Volume.cf:
					return val * (float)0.13368;
				case Types.Volume.ccf:
					return val * (float)(0.0013368);
				case Types.Volume.mcf:
					return val * (float)(0.00013368);
				case Types.Volume.mmcf:
					return val * (float)(0.00000013368);
				case Types.Volume.m3:
					return val * (float)0.003785;
				case Types.Volume.mm3:
					return val * (float)(0.000003785);
				case Types.Volume.mmm3:
					return val * (float)(0.000000003785);
				case Types.Volume.gal:
					return val;
				default:
					return float.NaN;
			}
		}

		void PopulateUnitsHashTable()
		{
			try
			{
				mUnits = new Hashtable();
				mUnits.Add("bbl", Types.Volume.bbl);
				mUnits.Add("cf", Types.Volume.cf);
				mUnits.Add("ccf", Types.Volume.ccf);
				mUnits.Add("mcf", Types.Volume.mcf);
				mUnits.Add("mmcf", Types.Volume.mmcf);
				mUnits.Add("m3", Types.Volume.m3);
				mUnits.Add("mm3", Types.Volume.mm3);
				mUnits.Add("mmm3", Types.Volume.mmm3);
				mUnits.Add("gal", Types.Volume.gal);
			}
			catch
			{
				// all keys were unique so we did not get a duplicate key exception
			}
		}
	}
}
