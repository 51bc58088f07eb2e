/*
 * Serializes a device project to an XML string and reads it back, checking that the project ID,
 * each device's product code and a property value set on the device all survive. It also checks
 * that serialization returns false when handed a null target string.
 */
using BelviLix.Plugins.Models.Device;
using Xunit;

namespace Plugins.Tests.Core
{
    public class DeviceProjectTests
    {
        [Fact]
        public void DevicesRoundTripWithTheirProperties()
        {
            var project = new DeviceProject("P-1");
            var device = new PluginDevice { Name = "Damper", ProductCode = "FD-200", UserCode = "FD1" };
            device.Properties.SetPropertyValue("Shape_ID", 1);
            project.Devices.Add(device);

            string xml = string.Empty;
            // SerializeDevices writes the XML through the ref string and returns whether it
            // succeeded; the second call below shows a null target gives false.
            Assert.True(DeviceProject.SerializeDevices(ref xml, project));
            DeviceProject read = DeviceProject.DeserializeDevices(xml, DeviceProject.GetKnownTypes());

            Assert.Equal("P-1", read.ID);
            Assert.Equal("FD-200", read.Devices[0].ProductCode);
            Assert.Equal(1, read.Devices[0].Properties.GetPropertyValue<int>("Shape_ID"));

            string none = null;
            Assert.False(DeviceProject.SerializeDevices(ref none, project));
        }
    }
}
