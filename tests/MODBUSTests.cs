using System;
using System.IO;
using System.Threading;
using Velbero.MODBUS;
using Velbero.MODBUS.Serial;
using Velbero.MODBUS.Slave;
using Xunit;

namespace Velbero.Tests
{
    [Collection("Storage Card")]
    public class MODBUSTests
    {
        [Fact]
        public void RequestWithABadCRCOrCutShortIsInvalid()
        {
            byte[] frame = { 1, 3, 0x9C, 0x41, 0, 3, 0x7B, 0x8F };
            Assert.True(new MODBUSFunctionRequest(frame).IsValidRequest);
            frame[5] = 4;
            Assert.False(new MODBUSFunctionRequest(frame).IsValidRequest);
            Assert.False(new MODBUSFunctionRequest(new byte[] { 1, 3, 0x9C, 0x41, 0, 3, 0x7B }).IsValidRequest);
        }

        [Fact]
        public void TransmitterMapSkipsBadLinesAndKeepsTheFirstEntry()
        {
            string dir = Path.Combine(Path.GetTempPath(), "modbus-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "t.map"), "1001,40001\nbad\n\n1001,40011\n 1002 , 30001\n");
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

        // A SCADA master on a pty reads the slave's holding registers, defined by holdreg.map and loaded from the
        // fixed data file, which was saved when the map defined fewer registers.
        [Fact]
        public void SlaveAnswersFromItsSavedRegistersAndStaysClosedAfterStop()
        {
            const string data = "/Storage Card/Velbero/MODBUS/holding_reg.dat";
            string dir = Path.Combine(Path.GetTempPath(), "modbus-" + Guid.NewGuid().ToString("N"));
            byte[] saved = File.Exists(data) ? File.ReadAllBytes(data) : null;
            bool madeDir = !Directory.Exists(Path.GetDirectoryName(data));
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(Path.GetDirectoryName(data));
            File.WriteAllText(Path.Combine(dir, "holdreg.map"), "40001,10\n\n");
            File.WriteAllBytes(data, new byte[] { 0x12, 0x34, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            MODBUSSlave slave = new MODBUSSlave { COMPort = 86, BaudRate = 9600, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One };
            using (Pty scada = new Pty("COM86"))
            {
                scada.Peer.ReadTimeout = 2000;
                try
                {
                    Assert.Equal(0, slave.Start(1, Protocol.MODBUS, dir));
                    Assert.Equal(MODBUSFunctionRequest.AppendCRC(new byte[] { 1, 3, 2, 0x12, 0x34 }),
                        scada.Ask(MODBUSFunctionRequest.AppendCRC(new byte[] { 1, 3, 0, 0, 0, 1 }), 7));
                    // 40010 lies past the saved registers.
                    Assert.Equal(MODBUSFunctionRequest.AppendCRC(new byte[] { 1, 3, 2, 0, 0 }),
                        scada.Ask(MODBUSFunctionRequest.AppendCRC(new byte[] { 1, 3, 0, 9, 0, 1 }), 7));

                    // The port's 10 s watchdog must not reopen it after Stop.
                    slave.Stop();
                    Thread.Sleep(11000);
                    Assert.Throws<TimeoutException>(() => scada.Ask(MODBUSFunctionRequest.AppendCRC(new byte[] { 1, 3, 0, 0, 0, 1 }), 7));
                }
                finally
                {
                    slave.Stop();
                    if (saved != null) File.WriteAllBytes(data, saved); else File.Delete(data);
                    foreach (string d in madeDir ? new[] { "/Storage Card/Velbero/MODBUS", "/Storage Card/Velbero", "/Storage Card" } : new string[0])
                    {
                        try { Directory.Delete(d); } catch { }
                    }
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
