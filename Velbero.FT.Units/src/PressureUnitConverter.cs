/*
 * Turns pressure unit symbols into Pressure values through a table the constructor fills once, and
 * converts float readings between units with two nested switches. Convert picks a helper by the
 * source unit, and each helper picks a fixed factor by the target unit. A KPa source is first
 * scaled to pascals and handed to the pascal helper, so there is no kilopascal helper. A unit
 * outside the listed cases yields float.NaN rather than an exception.
 */
using System;
using System.Collections;
using Velbero.FT.Units.Types;

namespace Velbero.FT.Units
{
	internal class PressureUnitConverter
	{
        #region private members
		/// <summary>
		/// Symbol-to-unit map; keys match only as exact, case-sensitive strings, so "kpa" does not
		/// find "KPa".
		/// </summary>
		private Hashtable mUnits;
		#endregion

		public PressureUnitConverter()
		{
			PopulateUnitsHashTable();
		}
		/// <summary>
		/// A symbol not in the table reads back as null, and the cast of null to Pressure then
		/// throws rather than returning a default unit; a null symbol throws from the Hashtable
		/// itself.
		/// </summary>
		public Pressure GetPressureUnitFromSymbol(string symbol)
		{
			return (Pressure)mUnits[symbol];
		}
		public float Convert(float val, Pressure from, Pressure to)
		{
			switch (from)
			{
				case Pressure.atm: return this.ConvertFromAtmosphere(val, to);
				case Pressure.bar: return this.ConvertFromBAR(val, to);
				case Pressure.Pa: return this.ConvertFromPascal(val, to);
				// Example: 2 KPa becomes 2000 Pa, and the pascal helper turns that into 2000 *
				// 0.00001 = 0.02 bar.
				case Pressure.KPa: return this.ConvertFromPascal(val*1000, to);
				case Pressure.psi: return this.ConvertFromPoundsPerSquareInch(val, to);
				default:
					return float.NaN;
			}
		}
		private float ConvertFromAtmosphere(float val, Pressure to)
		{
			switch (to)
			{
				case Pressure.atm: return val;
				case Pressure.bar: return val*1.01325F;
				case Pressure.Pa: return val*101325;
				case Pressure.KPa: return val*101.325F;
				case Pressure.psi: return val*14.696F;
				default:
					return float.NaN;
			}
		}
		private float ConvertFromBAR(float val, Pressure to)
		{
			switch (to)
			{
				case Pressure.atm: return val*0.98692F;
				case Pressure.bar: return val;
				case Pressure.Pa: return val*100000;
				case Pressure.KPa: return val*100;
				case Pressure.psi: return val*14.5038F;
				default:
					return float.NaN;
			}
		}
		private float ConvertFromPoundsPerSquareInch(float val, Pressure to)
		{
			switch (to)
			{
				case Pressure.atm: return val*0.068046F;
				case Pressure.bar: return val*0.068948F;
				case Pressure.Pa: return val*6894.76F;
				case Pressure.KPa: return val*6.89476F;
				case Pressure.psi: return val;
				default:
					return float.NaN;
			}
		}
		private float ConvertFromPascal(float val, Pressure to)
		{
			switch (to)
			{
				case Pressure.atm: return val*9.8692E-6F;
				case Pressure.bar: return val*0.00001F;
				case Pressure.Pa: return val;
				case Pressure.KPa: return val*0.001F;
				case Pressure.psi: return val*0.00014504F;
				default:
					return float.NaN;
			}
		}
        #region private methods
		/// <summary>
		/// Add throws on a duplicate key; the empty catch would then leave the later symbols out of
		/// the table with no error raised.
		/// </summary>
		private void PopulateUnitsHashTable()
		{
			try
			{
				mUnits = new Hashtable();
				mUnits.Add("atm", Pressure.atm);
				mUnits.Add("bar", Pressure.bar);
				mUnits.Add("Pa", Pressure.Pa);
				mUnits.Add("KPa", Pressure.KPa);
				mUnits.Add("psi", Pressure.psi);
			}
			catch 
			{
			}
		}
        #endregion
	}
}
