using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Velbero.FT.Transmitters;
using Velbero.MODBUS;
using Velbero.MODBUS.Master;
using Velbero.MODBUS.Slave;
using Xunit;

namespace Velbero.Tests
{
    // One class, so the tests that share MODBUSDataManager's static tables never run at once.
    public class MODBUSTests
    {
        // A socat pty pair: the program opens "COMn" in the working folder, the test talks on COMn.peer.
        class Pty : IDisposable
        {
            readonly Process mSocat;
            readonly string mCom;
            public readonly SerialPort Peer;

            public Pty(string com)
            {
                mCom = com;
                RemoveLinks();
                mSocat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + com + " pty,raw,echo=0,link=" + com + ".peer") { UseShellExecute = false });
                for (int i = 0; i < 50 && !File.Exists(com + ".peer"); i++)
                    Thread.Sleep(50);
                Peer = new SerialPort(com + ".peer", 9600) { ReadTimeout = 3000 };
                Peer.Open();
            }

            public byte[] Receive(int count)
            {
                byte[] buf = new byte[count];
                for (int n = 0; n < count; )
                    n += Peer.Read(buf, n, count - n);
                return buf;
            }

            public byte[] Ask(byte[] request, int replyLength)
            {
                Peer.Write(request, 0, request.Length);
                return Receive(replyLength);
            }

            public void Dispose()
            {
                Peer.Close();
                mSocat.Kill();
                mSocat.WaitForExit();
                RemoveLinks();
            }

            void RemoveLinks()
            {
                File.Delete(mCom);
                File.Delete(mCom + ".peer");
            }
        }

        static string TempDir(params string[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), "modbus-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < files.Length; i += 2)
                File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
            return dir;
        }

        static PressureTransmitter Pressure(int address, float pressure, short battery)
        {
            byte[] f = new byte[18];
            f[0] = 129;
            Array.Copy(BitConverter.GetBytes(address), 0, f, 1, 4);
            Array.Copy(BitConverter.GetBytes(pressure), 0, f, 10, 4);
            Array.Copy(BitConverter.GetBytes(battery), 0, f, 16, 2);
            return (PressureTransmitter)TransmitterProcessor.GetTransmitterObject(129, f);
        }

        [Fact]
        public void SlaveServesTheRegistersThatReadingsFill()
        {
            string dir = TempDir("holdreg.map", "40001,6\n", "MODBUSTransmitter.map", "1001,40001\n");
            using (Pty pty = new Pty("COM81"))
            {
                MODBUSSlave slave = new MODBUSSlave();
                slave.BaudRate = 9600;
                slave.COMPort = 81;
                slave.DataBits = 8;
                slave.Is16Bit = true;
                slave.MODBUSTransmitterMapFilePath = Path.Combine(dir, "MODBUSTransmitter.map");
                Assert.Equal(0, slave.Start(1, Protocol.MODBUS, dir));
                try
                {
                    PressureTransmitter p = Pressure(1001, 150.4f, 36);
                    slave.WriteVelberoPressureReadingToMODBUS(ref p);

                    byte[] reply = pty.Ask(new byte[] { 1, 3, 0, 0, 0, 3, 0x05, 0xCB }, 11);
                    Assert.Equal(new byte[] { 1, 3, 6, 0, 150, 0, 36 }, reply.Take(7).ToArray());
                    short count = BigEndian.ConvertToInt16(new byte[] { reply[7], reply[8] });

                    slave.WriteVelberoPressureReadingToMODBUS(ref p);
                    reply = pty.Ask(new byte[] { 1, 3, 0, 2, 0, 1, 0x25, 0xCA }, 7);
                    Assert.Equal(count + 1, BigEndian.ConvertToInt16(new byte[] { reply[3], reply[4] }));

                    Assert.Equal(new byte[] { 1, 0x83, 2, 0xC0, 0xF1 }, pty.Ask(new byte[] { 1, 3, 0, 100, 0, 1, 0xC5, 0xD5 }, 5));
                }
                finally
                {
                    slave.Stop();
                    Directory.Delete(dir, true);
                }
            }
        }

        [Fact]
        public void MasterRaisesEachDeviceAnswerAsAType204Reading()
        {
            string dir = TempDir("MODBUSMaster.map", "1,3,0,4,9001\n");
            using (Pty pty = new Pty("COM82"))
            {
                MODBUSMaster master = new MODBUSMaster();
                byte[] reading = null;
                master.MODBUSDataReceived += (s, e) => reading = e.TransmitterData;
                master.BaudRate = 9600;
                master.COMPort = 82;
                master.DataBits = 8;
                try
                {
                    Assert.Equal(0, master.Start(Protocol.MODBUS, 10, Path.Combine(dir, "MODBUSMaster.map")));
                    Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 4, 0x44, 0x09 }, pty.Receive(8));
                    pty.Peer.Write(new byte[] { 1, 3, 8, 0, 100, 0, 200, 1, 44, 1, 144, 0x90, 0x08 }, 0, 13);
                    for (int i = 0; i < 40 && reading == null; i++)
                        Thread.Sleep(50);

                    Assert.Equal(new byte[] { 0xCC, 0x23, 0x29, 3, 8, 0, 100, 0, 200, 1, 44, 1, 144, 0x81, 0xD1 }, reading);
                }
                finally
                {
                    master.Dispose();
                    Directory.Delete(dir, true);
                }
            }
        }

        [Fact]
        public void RequestIsParsedAndABadCRCRejected()
        {
            byte[] frame = { 1, 3, 0x9C, 0x41, 0, 3, 0x7B, 0x8F };
            MODBUSFunctionRequest req = new MODBUSFunctionRequest(frame);
            Assert.True(req.IsValidRequest);
            Assert.Equal(MODBUSFunction.ReadHoldingRegisters, req.Function);
            Assert.Equal(1, req.SlaveAddress);
            Assert.Equal(40001, req.StartRegister);
            Assert.Equal(3, req.RegisterCount);

            frame[5] = 4;
            Assert.False(new MODBUSFunctionRequest(frame).IsValidRequest);
            Assert.False(new MODBUSFunctionRequest(new byte[] { 1, 3, 0x9C, 0x41, 0, 3, 0x7B }).IsValidRequest);
        }

        [Fact]
        public void ResponseAndExceptionFramesCarryTheirCRC()
        {
            Assert.Equal(new byte[] { 1, 3, 6, 0, 150, 0, 36, 0, 2, 0xA8, 0xA2 },
                new MODBUSFunctionResponse(1, MODBUSFunction.ReadHoldingRegisters, new byte[] { 0, 150, 0, 36, 0, 2 }).GetFormattedResponse());
            Assert.Equal(new byte[] { 1, 0x83, 2, 0xC0, 0xF1 },
                new MODBUSFunctionExceptionResponse(1, MODBUSFunction.ReadHoldingRegisters, MODBUSException.Illegal_Data_Address).GetFormattedResponse());
        }

        [Fact]
        public void BigEndianConvertsHighByteFirstAndReverseSwapsRegisters()
        {
            Assert.Equal(new byte[] { 0x43, 0x16, 0x66, 0x66 }, BigEndian.ConvertToByteArray(150.4f));
            Assert.Equal(new byte[] { 0xFF, 0x38 }, BigEndian.ConvertToByteArray((short)-200));
            Assert.Equal(-200, BigEndian.ConvertToInt16(new byte[] { 0xFF, 0x38 }));
            Assert.Equal(65336, BigEndian.ConvertToUInt16(new byte[] { 0xFF, 0x38 }));
            Assert.Equal(-2, BigEndian.ConvertToInt32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }));
            Assert.Equal(150.4f, BigEndian.ConvertToIEEEFloat(new byte[] { 0x43, 0x16, 0x66, 0x66 }));
            Assert.Equal(150.4f, BigEndian.ConvertToIEEEFloatReverse(new byte[] { 0x66, 0x66, 0x43, 0x16 }));
            Assert.Equal(131073u, BigEndian.ConvertToUInt32Reverse(new byte[] { 0, 1, 0, 2 }));
            Assert.Equal(-2, BigEndian.ConvertToInt32Reverse(new byte[] { 0xFF, 0xFE, 0xFF, 0xFF }));
        }

        [Fact]
        public void TransmitterMapSkipsBadLinesAndKeepsTheFirstEntry()
        {
            string dir = TempDir("t.map", "1001,40001\nbad\n\n1001,40011\n 1002 , 30001\n");
            try
            {
                MODBUSTransmitterMap map = new MODBUSTransmitterMap(Path.Combine(dir, "t.map"));
                Assert.Equal(40001, map.GetMODBUSRegFromTransmitterID(1001));
                Assert.Equal(30001, map.GetMODBUSRegFromTransmitterID(1002));
                Assert.Equal(-1, map.GetMODBUSRegFromTransmitterID(999));
                Assert.Equal(-1, new MODBUSTransmitterMap(Path.Combine(dir, "none.map")).GetMODBUSRegFromTransmitterID(1001));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
