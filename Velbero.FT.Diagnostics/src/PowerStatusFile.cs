/*
 * Persists the power level as one integer in a file, reached through a static property backed by a
 * single instance that the static constructor creates. Reading falls back to green when the file
 * is missing or unreadable. Each write replaces the file's contents, and write errors are ignored,
 * so setting the property does not throw.
 */
using System;
using System.IO;

using Power = Velbero.FT.Diagnostics.Power;

namespace Velbero.FT.Diagnostics
{
    /// <summary>
    /// a class to read and write the power status to a file
    ///     because multiple processes need to know the power status
    /// </summary>
    class PowerStatusFile
    {
        const string FILE_NAME = "\\Storage Card\\Velbero\\status.bps";

        static PowerStatusFile mPSF;

        static PowerStatusFile()
        {
            mPSF = new PowerStatusFile();
        }

        /// <summary>
        /// Power Status
        /// </summary>
        public static Power.Status PowerStatus
        {
            get 
            {
                // The outer catch also covers failures outside GetStatus's own try.
                try { return mPSF.GetStatus(); }
                catch { return Power.Status.PowerGreen; }
            }
            set
            {
                mPSF.SetStatus(value);
            }
        }

        private Power.Status GetStatus()
        {
            FileStream fs;
            BinaryReader br;
            int val;

            try
            {
                if (!File.Exists(FILE_NAME))
                    return Power.Status.PowerGreen;

                // If the file disappears between the existence check and this open, the exception
                // lands in the catch and reports green.
                fs = new FileStream(FILE_NAME, FileMode.Open);
                br = new BinaryReader(fs);

                try
                {
                    val = br.ReadInt32();
                }
                finally
                {
                    br.Close();
                    fs.Close();
                }

                // The cast maps 0, 1 and 2 to green, amber and red.
                return (Power.Status)val;
            }
            catch
            {
                return Power.Status.PowerGreen;
            }
        }

        /// <summary>
        /// Set the power status to the file
        /// </summary>
        /// <param name="status"></param>
        private void SetStatus(Power.Status status)
        {
            FileStream fw;
            BinaryWriter bw;

            try
            {
                // FileMode.Create truncates an existing file, so the new value replaces the old
                // one rather than being appended.
                fw = new FileStream(FILE_NAME, FileMode.Create);
                bw = new BinaryWriter(fw);

                // Writes the int's four bytes with no length prefix, which ReadInt32 in GetStatus
                // reads back as one value.
                bw.Write(BitConverter.GetBytes((int)status));

                bw.Close();
                fw.Close();
            }
            catch { }
        }
    }
}
