using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Velbero.FT.Analog.Output;
using Velbero.FT.Transmitters;
using Xunit;

namespace Velbero.Tests
{
    [Collection("Storage Card")]
    public class AnalogTests : IDisposable
    {
        const string IO_DIR = "/Storage Card/Velbero/IO";
        const short PORT = 87;

        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern int read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        readonly int mBoard;
        readonly string[] mCardFiles = { IO_DIR + "/ioboards.cfg", IO_DIR + "/AO/TransmitterAO.map" };
        readonly string[] mSaved = new string[2];

        /// <summary>
        /// The StackDaq board is the master side of a pseudo-terminal, linked as COM87 where the
        /// controller opens it.
        /// </summary>
        public AnalogTests()
        {
            Directory.CreateDirectory(IO_DIR + "/AO");
            for (int i = 0; i < 2; i++)
                mSaved[i] = File.Exists(mCardFiles[i]) ? File.ReadAllText(mCardFiles[i]) : null;
            File.WriteAllText(IO_DIR + "/ioboards.cfg", "SD-ADC 00001\nSD-DAC 01010\n");
            File.WriteAllText(IO_DIR + "/AO/TransmitterAO.map",
                "1001,0,200,01010,3,2.5\n1005,0,10,00001,1,1\n\n1002,0,100,01010,4,0\nbad line\n1003,0,10,01010,5,1\n");

            mBoard = posix_openpt(2 | 0x100 | 0x800);   // O_RDWR | O_NOCTTY | O_NONBLOCK
            grantpt(mBoard);
            unlockpt(mBoard);
            File.Delete("COM" + PORT);
            symlink(Marshal.PtrToStringAnsi(ptsname(mBoard)), "COM" + PORT);
        }

        public void Dispose()
        {
            File.Delete("COM" + PORT);
            for (int i = 0; i < 2; i++)
                if (mSaved[i] != null) File.WriteAllText(mCardFiles[i], mSaved[i]); else File.Delete(mCardFiles[i]);
            foreach (string dir in new[] { IO_DIR + "/AO", IO_DIR, "/Storage Card/Velbero", "/Storage Card" })
            {
                try { Directory.Delete(dir); } catch { }
            }
            close(mBoard);
        }

        /// <summary>
        /// What the board has been sent since the last call.
        /// </summary>
        string Commands()
        {
            StringBuilder sb = new StringBuilder();
            byte[] b = new byte[256];
            for (int n; (n = read(mBoard, b, (IntPtr)b.Length)) > 0; )
                sb.Append(Encoding.ASCII.GetString(b, 0, n));
            return sb.ToString();
        }

        static PressureTransmitter Pressure(int address, float value)
        {
            byte[] frame = new byte[18];
            frame[0] = 129;
            BitConverter.GetBytes(address).CopyTo(frame, 1);
            BitConverter.GetBytes(value).CopyTo(frame, 10);
            return (PressureTransmitter)TransmitterProcessor.GetTransmitterObject(frame[0], frame);
        }

        [Fact]
        public void MappedSDDACChannelsGetTheirDefaultThenScaledClampedVolts()
        {
            AnalogOutputController aoc = new AnalogOutputController();
            List<float> shown = new List<float>();
            aoc.IsDisplayView = true;
            aoc.AnalogOutputValueChanged += (s, e) => shown.Add(e.Voltage);
            aoc.ComPort = PORT;
            try
            {
                Assert.True(aoc.Start());
                // The SD-ADC board's entry and the bad line are skipped.
                Assert.Equal("KDC250\r\nKDD0\r\nKDE100\r\n", Commands());

                foreach (float value in new[] { 50f, 250f, -20f })
                {
                    PressureTransmitter reading = Pressure(1001, value);
                    aoc.WriteVelberoPressureReadingToAO(ref reading);
                }
                PressureTransmitter unmapped = Pressure(1004, 5);
                aoc.WriteVelberoPressureReadingToAO(ref unmapped);

                Assert.Equal("KVC250\r\nKVC1000\r\nKVC0\r\n", Commands());
                Assert.Equal(new[] { 2.5f, 10f, 0f }, shown);
            }
            finally
            {
                aoc.Stop();
            }
        }
    }
}
