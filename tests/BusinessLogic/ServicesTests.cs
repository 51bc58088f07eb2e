using System.Linq;
using Brarania.BusinessLayerLogic;
using Plugins.Tests.PluginService;
using Welvidor.GlobalEntities;
using Xunit;

namespace Plugins.Tests.BusinessLogic;

// The services' product lists hold Hood, Light... objects, which Mono cannot load (WPF 3D types);
// these tests reach the product database queries behind them.
public class ServicesTests
{
	public ServicesTests()
	{
		Assert.NotNull(TestDatabase.Folder);
	}

	[Fact]
	public void HoodSizesComeFromHoodFamiliesOfTheHoodClassOnly()
	{
		Assert.Equal(new[] { "HOOD-T-1200", "HOOD-T-1500" }, new HoodService(new ErrorHandler()).GetAllHoodProductSizes().Select(s => s.ProductCode));
		Assert.Equal(new[] { "HOOD-T-1200", "HOOD-T-1500" }, new DeviceService(new ErrorHandler()).GetAllQpdProductSizes(TestDatabase.HoodFamily).Select(s => s.ProductCode));
	}

	[Fact]
	public void LightsAndDistributionBoxesComeFromTheirObjectClasses()
	{
		Assert.Equal("Lamp LED 1200", new LightService(new ErrorHandler()).GetAllLightProductSizes().Single().ProductCode);
		Assert.Equal("Distribution Box 4", new DistributionBoxService(new ErrorHandler()).GetAllDistributionBoxSizes().Single().ProductCode);
	}
}
