/*
 * Checks that AirSides files systems onto the supply or extract side by subsystem type and sums
 * their flows and pressure drops. A heating system type is not filed at all.
 */
using BelviLix.Plugins;
using BelviLix.Plugins.Models;
using Xunit;
using SystemType = BelviLix.Plugins.MagiDefines.EWA_SystemType;

namespace Plugins.Tests.Core
{
    public class AirSidesTests
    {
        [Fact]
        public void SystemsAreFiledBySideAndSummed()
        {
            var sides = new AirSides();
            sides.AddSystem("1", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 100, 120);
            sides.AddSystem("2", SystemType.EWA_SUBSYSTEMTYPE_SUPPLY, 50, -150);
            sides.AddSystem("3", SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR, 400, 60);
            sides.AddSystem("4", SystemType.EWA_SUBSYSTEMTYPE_EXTRACT, 80, 90);
            sides.AddSystem("5", SystemType.EWA_SUBSYSTEMTYPE_EXHAUST, 70, -40);
            sides.AddSystem("6", SystemType.EWA_SYSTEMTYPE_HEAT, 1, 1);

            // Flows of SystemsIn only; pressure drops: the largest magnitude in plus the largest out.
            Assert.Equal(150, sides.SupplyAirSide.SumAirFlowValues());
            // The supply side has drops of 120 and -150 coming in, largest magnitude 150, and the
            // outdoor drop of 60 going out, so 150 + 60 = 210; the outdoor flow of 400 is not
            // counted in the 150.
            Assert.Equal(210, sides.SupplyAirSide.SumPressureDropValues());
            Assert.Equal(80, sides.ExtractAirSide.SumAirFlowValues());
            // The extract side has flow 80 coming in, and drop 90 in plus the magnitude 40 of the
            // exhaust drop out, giving 130.
            Assert.Equal(130, sides.ExtractAirSide.SumPressureDropValues());
            // This gives 120 rather than the magnitude 150 used in the sum.
            Assert.Equal(120, sides.SupplyAirSide.GetSupplySystemPressureDrop());
            Assert.Equal("3", sides.SupplyAirSide.GetFirstSystemID(SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR));
            Assert.True(sides.ContainsSystem("5"));
            // System 6, of the heating type, was not added to either side.
            Assert.False(sides.ContainsSystem("6"));
        }
    }
}
