/*
 * Checks the white-balance conversions both ways. A temperature and tint turned into RGB gains
 * come back within 15 kelvin and half a tint unit, and gains that match no temperature leave the
 * inputs as they were.
 */
using GarmeNia;
using Xunit;

namespace GarmeNia.Tests
{
    public class ConversionsTests
    {
        [Fact]
        public void AColourTemperatureBecomesWhiteBalanceGainsAndBack()
        {
            double r = 1.0, g = 1.0, b = 1.0;
            Conversions.GetWBFromColorTemp(ref r, ref g, ref b, 5000.0, 10.0);

            // Light warmer than daylight is balanced by lowering red and raising blue.
            Assert.True(r < 1.0 && b > 1.0);

            double kelvin = 6500.0, tint = 0.0;
            Conversions.GetColorTempFromWB(ref kelvin, ref tint, r, g, b);
            Assert.InRange(kelvin, 4985.0, 5015.0);
            Assert.InRange(tint, 9.5, 10.5);
        }

        [Fact]
        public void GainsNoTemperatureGivesLeaveTheTemperatureAsItWas()
        {
            double kelvin = 6500.0, tint = 0.0;
            // Gains of 10, 0.4 and 0.4 match no temperature, so both ref values keep 6500 and 0.
            Conversions.GetColorTempFromWB(ref kelvin, ref tint, 10.0, 0.4, 0.4);

            Assert.Equal(6500.0, kelvin);
            Assert.Equal(0.0, tint);
        }
    }
}
