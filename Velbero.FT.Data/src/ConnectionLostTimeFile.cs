using System;
using System.IO;

namespace Velbero.FT.Data
{
    /// <summary>
    /// Keeps the UTC time since which the link is lost in a file, so an outage recorded before a
    /// restart is still resent afterwards. No method throws.
    /// </summary>
    public static class ConnectionLostTimeFile
    {
        const string FILE_NAME = "\\Storage Card\\Velbero\\connlost.dat";

        public static bool Exists()
        {
            try { return File.Exists(FILE_NAME); }
            catch { return false; }
        }

        /// <summary>
        /// Records the outage start. An earlier time already recorded is kept, so a second loss
        /// before the resend does not skip the readings of the first.
        /// </summary>
        public static void Create(DateTime lostTime)
        {
            try
            {
                DateTime recorded = Read();
                if (recorded != DateTime.MinValue && recorded <= lostTime)
                {
                    return;
                }

                using (BinaryWriter bw = new BinaryWriter(new FileStream(FILE_NAME, FileMode.Create)))
                {
                    bw.Write(lostTime.Ticks);
                }
            }
            catch { }
        }

        /// <summary>
        /// DateTime.MinValue when nothing usable is recorded.
        /// </summary>
        public static DateTime Read()
        {
            try
            {
                using (BinaryReader br = new BinaryReader(new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read)))
                {
                    return new DateTime(br.ReadInt64(), DateTimeKind.Utc);
                }
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        public static void Delete()
        {
            try { File.Delete(FILE_NAME); }
            catch { }
        }
    }
}
