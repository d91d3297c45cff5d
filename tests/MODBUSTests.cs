using System;
using System.IO;
using Velbero.MODBUS;
using Xunit;

namespace Velbero.Tests
{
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
    }
}
