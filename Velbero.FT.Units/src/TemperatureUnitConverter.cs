/*
 * Maps temperature symbols to Temperature values and converts float readings among Celsius,
 * Fahrenheit, Kelvin and Rankine. Convert selects a helper by the source scale. Each helper then
 * applies, for the target scale, an offset and the 1.8 or 0.5555556 (about 5/9) factor. Unlisted
 * scales give float.NaN.
 */
using System;
using System.Collections;
using Velbero.FT.Units.Types;

namespace Velbero.FT.Units
{
	internal class TemperatureUnitConverter
	{
        #region private members
		private Hashtable mUnits;
        #endregion

		public TemperatureUnitConverter()
		{
			PopulateUnitsHashTable();
		}
		/// <summary>
		/// A one-character symbol gets the degree sign prefixed, so "C" and "ºC" both find Celsius;
		/// an empty or unknown symbol finds nothing and the cast of null throws, and a null symbol
		/// throws on Length.
		/// </summary>
		public Temperature GetTemperatureUnitFromSymbol(string symbol)
		{
			if (symbol.Length == 1)
				symbol = "º" + symbol;
			return (Temperature)mUnits[symbol];
		}
		public float Convert(float val, Temperature from, Temperature to)
		{
			switch (from)
			{
				case Temperature.Celsius: return this.ConvertFromCelsius(val, to);
				case Temperature.Farenheit: return this.ConvertFromFarenheit(val, to);
				case Temperature.Kelvin: return this.ConvertFromKelvin(val, to);
				case Temperature.Rankine: return this.ConvertFromRankine(val, to);
				default:
					return float.NaN;
			}
		}
		private float ConvertFromCelsius(float val, Temperature to)
		{
			switch (to)
			{
				case Temperature.Celsius: return val;
				// Example: 100 ºC gives 100 * 1.8 + 32 = 212 ºF.
				case Temperature.Farenheit: return val*1.8F+32F;
				case Temperature.Kelvin: return val+273.15F;
				case Temperature.Rankine: return (val+273.15F)*1.8F;
				default:
					return float.NaN;
			}
		}
		private float ConvertFromFarenheit(float val, Temperature to)
		{
			switch (to)
			{
				case Temperature.Celsius : return (val-32F)*0.5555556F ;
				case Temperature.Farenheit: return val;
				// Adding 459.67 first moves the value onto the Rankine scale before rescaling: 212
				// ºF gives 671.67 * 0.5555556, about 373.15 K.
				case Temperature.Kelvin: return (val+459.67F)*0.5555556F ;
				case Temperature.Rankine: return val+459.67F;
				default:
					return float.NaN;
			}
		}
		private float ConvertFromKelvin(float val, Temperature to)
		{
			switch (to)
			{
				case Temperature.Celsius: return val- 273.15F;
				case Temperature.Farenheit: return val*1.8F - 459.67F;
				case Temperature.Kelvin: return val;
				case Temperature.Rankine: return val*1.8F;
				default:
					return float.NaN;
			}
		}
		private float ConvertFromRankine(float val, Temperature to)
		{
			switch (to)
			{
				// Subtracting 491.67 moves the value to a zero at 0 ºC: 671.67 ºR gives 180 *
				// 0.5555556, about 100 ºC.
				case Temperature.Celsius: return (val-491.67F)*0.5555556F ;
				case Temperature.Farenheit: return val -459.67F;
				case Temperature.Kelvin: return val*0.5555556F;
				case Temperature.Rankine: return val;
				default:
					return float.NaN;
			}
		}
        #region private methods
        private void PopulateUnitsHashTable()
        {
            try
            {
                mUnits = new Hashtable();
                mUnits.Add("ºC", Temperature.Celsius);
                mUnits.Add("ºF", Temperature.Farenheit);
                // The Kelvin key also carries the degree sign, because the lookup adds it to any
                // one-character symbol such as "K".
                mUnits.Add("ºK", Temperature.Kelvin);
                mUnits.Add("ºR", Temperature.Rankine);
            }
            catch
            {
            }
        }
        #endregion

    }
}
