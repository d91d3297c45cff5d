/*
 * Loads the units used for temperature, pressure, volume and volume flow from a units file into
 * static fields, once, when UnitsConfigData is first used. Each line is split at '=' into a type
 * code and a unit symbol, and UnitsConverter turns the symbol into a unit value. A missing file or
 * a bad line leaves the affected fields at their previous values.
 */
namespace Velbero.FT.Configuration.Units
{
    using System;
    using System.IO;
    using Velbero.FT.Units;

    public class UnitsConfigData
    {
        public static Velbero.FT.Units.Types.Temperature Temperature;
        public static Velbero.FT.Units.Types.Pressure Pressure;
        public static Velbero.FT.Units.Types.Volume Volume;
        public static Velbero.FT.Units.Types.VolumeFlow VolumeFlow;

        static UnitsConfigData()
        {
            ReadUnits();
        }
        private static void ReadUnits()
        {
            try
            {
                if (File.Exists(@"\Storage Card\Velbero\units.cfg"))
                {
                    string[] sp;
                    char[] spchar = { '=' };
                    string contents;
                    StreamReader sr = new StreamReader(@"\Storage Card\Velbero\units.cfg");
                    // The finally block closes the file even if reading a line throws.
                    try
                    {
                        while ((contents = sr.ReadLine()) != null)
                        {
                            sp = new string[2] { "", "" };
                            sp = contents.Split(spchar);
                            // A line without '=' makes sp[1] throw, and only that line is skipped.
                            try
                            {
                                ProcessParameter(sp[0].Trim(), sp[1].Trim());
                            }
                            catch { }
                        }
                    }
                    finally
                    {
                        sr.Close();
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Type codes are matched exactly, including case. V and VF are distinct keys, so a VF line
        /// never sets Volume, and any other code is ignored.
        /// </summary>
        private static void ProcessParameter(string type, string unit)
        {
            switch (type)
            {
                case "T":
                    Temperature = UnitsConverter.GetTemperatureUnitFromSymbol(unit);
                    break;
                case "P":
                    Pressure = UnitsConverter.GetPressureUnitFromSymbol(unit);
                    break;
                case "V":
                    Volume = UnitsConverter.GetVolumeUnitFromSymbol(unit);
                    break;
                case "VF":
                    VolumeFlow = UnitsConverter.GetVolumeFlowUnitFromSymbol(unit);
                    break;
            }
        }
    }
}
