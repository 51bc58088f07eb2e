/*
 * Declares what products with heating and cooling water connections expose: dimensioning data for
 * each side, plus, for a variant, its powers and whether it has each feature.
 */
namespace BelviLix.Plugins.Models.Piping
{
    /// <summary>
    /// A product with heating and cooling water connections.
    /// </summary>
    public interface IHeatingCoolingDevice
    {
        HeatingCoolingDimData CoolingDeviceDimData { get; set; }

        HeatingCoolingDimData HeatingDeviceDimData { get; set; }
    }

    public interface IHeatingCoolingDeviceVariant : IHeatingCoolingDevice
    {
        double CoolingPower { get; set; }

        double HeatingPower { get; set; }

        bool HasCoolingFeature();

        bool HasHeatingFeature();
    }
}
