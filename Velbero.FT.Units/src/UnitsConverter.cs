/*
 * Offers static entry points that forward each conversion and symbol lookup to one converter per
 * quantity, chosen by overload on the unit enum type. The static constructor builds all four
 * converters before any member runs. Every caller therefore shares the same instances and their
 * symbol tables.
 */
using System;
using Velbero.FT.Units.Types;

namespace Velbero.FT.Units
{
	public class UnitsConverter
	{
		#region static classes
		private static PressureUnitConverter mPressure;
		private static TemperatureUnitConverter mTemperature;
		/// <summary>
		/// This volume converter is a separate object from the one VolumeFlowUnitConverter keeps
		/// for its own volume step.
		/// </summary>
		private static VolumeUnitConverter mVolume;
		private static VolumeFlowUnitConverter mVolumeFlow;
		#endregion

		static UnitsConverter()
		{
			mPressure = new PressureUnitConverter();
			mTemperature = new TemperatureUnitConverter();
			mVolume = new VolumeUnitConverter();
			mVolumeFlow = new VolumeFlowUnitConverter();
		}

		public static float Convert(float val, Pressure from, Pressure to)
		{
			return mPressure.Convert(val, from, to);
		}
		public static float Convert(float val, Temperature from, Temperature to)
		{
			return mTemperature.Convert(val, from, to);
		}
		public static float Convert(float val, Volume from, Volume to)
		{
			return mVolume.Convert(val, from, to);
		}
		public static float Convert(float val, VolumeFlow from, VolumeFlow to)
		{
			return mVolumeFlow.Convert(val, from, to);
		}

		public static Temperature GetTemperatureUnitFromSymbol(string symbol)
		{
			return mTemperature.GetTemperatureUnitFromSymbol(symbol);
		}
		public static Volume GetVolumeUnitFromSymbol(string symbol)
		{
			return mVolume.GetVolumeUnitFromSymbol(symbol);
		}
		public static Pressure GetPressureUnitFromSymbol(string symbol)
		{
			return mPressure.GetPressureUnitFromSymbol(symbol);
		}
		public static VolumeFlow GetVolumeFlowUnitFromSymbol(string symbol)
		{
			return mVolumeFlow.GetVolumeFlowUnitFromSymbol(symbol);
		}
	}
}
