using System;

namespace Velbero.FT.Engineering.Calculators.Diagnostic
{
    public class BatterySOCCalculator
    {
        /// <summary>
        /// Temperature compensation factor (V/degree)
        /// </summary>
        public static float TemperatureCompensationFactor = -0.025f;

        /// <summary>
        /// Ambient temperature for battery SOC calculation
        /// </summary>
        public static float Temperature = 0.0f; // Default value

        /// <summary>
        /// Battery terminal correction offset value.
        /// </summary>
        public static float BatteryTerminalCorrection = 0.1f;

        /// <summary>
        /// Returns the SOC percentage bounded between [0, 100].
        /// </summary>
        /// <param name="voltage"> Battery Voltage in V </param>
        /// <param name="temperature"> Battery Temperature in Deg Celsius </param>
        public static float BatteryPercentageSOC(float voltage, float temperature)
        {
            try
            {
                float v0, v1;

                v0 = voltage + BatteryTerminalCorrection;   // In Volts

                // The factor is negative, so temperatures below 25 °C raise v1. At 0 °C this adds
                // 0.625 V.
                v1 = v0 + (temperature - 25.0f) * TemperatureCompensationFactor;  // Temperature compensation (in V)

                // The quadratic bottoms out near 10.42 V and rises again below it, so low voltages
                // are forced to 0 here rather than evaluated.
                if (v1 < 10.5)
                {
                    return 0.0f;
                }

                // Quadratic fit of SOC against compensated voltage. For example, 12.5 V at 25 °C
                // gives v1 = 12.6, which yields about 70.37%.
                float percent = Convert.ToSingle(Math.Round(100.0 * (0.1538 * v1 * v1 - 3.2056 * v1 + 16.677), 2));

                return (percent > 100) ? 100.0f : ((percent < 0) ? 0.0f : percent);
            }
            catch
            {
                return float.NaN;
            }
        }

        /// <param name="voltage"> Battery Voltage in V </param>
        /// <param name="temperature"> Battery Temperature in Deg Celsius </param>
        public static short BatteryIndicatorSOC(float voltage, float temperature)
        {
            try
            {
                float percent;

                percent = BatteryPercentageSOC(voltage, temperature);

                // Truncates the percentage, so 0–100 maps to 0–10, and only a full 100% gives 10.
                return (short)(percent / 10.0f);
            }
            catch
            {
                return -1; // Valid values are [0, 10]
            }
        }
    }
}
