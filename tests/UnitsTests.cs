using Velbero.FT.Units;
using Velbero.FT.Units.Types;
using Xunit;

namespace Velbero.Tests
{
    public class UnitsTests
    {
        [Fact]
        public void ConvertsBetweenUnitsFoundBySymbol()
        {
            Assert.Equal(14.696f, UnitsConverter.Convert(1f, Pressure.atm, UnitsConverter.GetPressureUnitFromSymbol("psi")), 3);
            Assert.Equal(212f, UnitsConverter.Convert(100f, Temperature.Celsius, Temperature.Farenheit), 3);
            Assert.Equal(1f, UnitsConverter.Convert(3600f, VolumeFlow.bblph, UnitsConverter.GetVolumeFlowUnitFromSymbol("bbl/s")), 3);
        }
    }
}
