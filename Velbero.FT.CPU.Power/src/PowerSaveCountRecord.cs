using System;
using System.IO;

namespace Velbero.FT.CPU.Power
{
    /// <summary>
    /// Keeps the power save interval count in a file beside the power status file, so the count
    /// survives a suspend and a restart.
    /// </summary>
    public class PowerSaveCountRecord
    {
        const string FILE_NAME = "\\Storage Card\\Velbero\\powersave.cnt";

        /// <summary>
        /// A missing or unreadable file counts as 1, the start of the schedule.
        /// </summary>
        public static short ReadPowerSaveIntervalCount()
        {
            try
            {
                if (!File.Exists(FILE_NAME))
                    return 1;

                using (BinaryReader br = new BinaryReader(new FileStream(FILE_NAME, FileMode.Open)))
                {
                    return br.ReadInt16();
                }
            }
            catch
            {
                return 1;
            }
        }

        public static void WritePowerSaveIntervalCount(short count)
        {
            using (BinaryWriter bw = new BinaryWriter(new FileStream(FILE_NAME, FileMode.Create)))
            {
                bw.Write(count);
            }
        }

        public static void Delete()
        {
            if (File.Exists(FILE_NAME))
                File.Delete(FILE_NAME);
        }
    }
}
