using BelviLix.Plugins;
using BelviLix.Plugins.Services;
using Xunit;

namespace Plugins.Tests.Core
{
    /// <summary>
    /// Values that one part sets under one name and another reads under another.
    /// </summary>
    public class RoleNamesTests
    {
        // The room dialog's "Open <module>" button sets SelectTool; SpaceSelection returns the
        // rooms picked when the type becomes DEFAULT.
        [Fact]
        public void OpeningTheSelectionToolEndsTheRoomPickWithTheRooms()
        {
            Assert.Equal(RoomSelectionType.DEFAULT, RoomSelectionType.SelectTool);
        }

        // The room systems dialog tags its water systems; the product view models preselect them
        // as cooling and heating supply.
        [Fact]
        public void RoomWaterSystemsArePreselectedAsSupplySystems()
        {
            Assert.Equal(PluginSystemTypes.CoolingSupply, PluginSystemTypes.SupplyAirWaterCoolingSystem);
            Assert.Equal(PluginSystemTypes.HeatingSupply, PluginSystemTypes.SupplyAirWaterHeatingSystem);
        }
    }
}
