using System.Text;
using Xunit;

namespace Velbero.Tests
{
    public class CRC16Tests
    {
        [Fact]
        public void GivesTheModbusCheckValueLowByteFirst()
        {
            byte lo = 0, hi = 0;
            Velbero.RTComCRC.CRC16.GetCRC16(Encoding.ASCII.GetBytes("123456789"), ref lo, ref hi);
            Assert.Equal(0x37, lo);
            Assert.Equal(0x4B, hi);
        }
    }
}
