/*
 * Round-trips product models through XmlSerializeUtils and checks what comes back. A products list
 * holding a plain air device and a climate beam keeps each element's concrete type, the beam's
 * variants and which variant is selected. A hood with two modules keeps values that are derived
 * from each module's parameter string and product code. The asserts also pin down how the extract
 * and supply user codes are built from the hood's user code, and how flows and statistics classes
 * are totalled over the modules.
 */
using System.Collections.Generic;
using BelviLix.Plugins;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Models.Ventilation;
using Xunit;

namespace Plugins.Tests.Core
{
    public class ProductModelTests
    {
        [Fact]
        public void ProductsListKeepsDeviceTypesAndSelectedVariant()
        {
            // The single ProductCodes entry for area ALL is what readBeam.ProductCode returns
            // after the round trip.
            var beam = new ClimateBeam { Class = "CoolingBeamType", ProductCodes = new List<ProductCode> { new ProductCode { Area = "ALL", Value = "CB-1" } } };
            beam.Variants.Add(new ClimateBeamVariant { ID = "v1", CoolingPower = 450, GeometryModelParams = "L=1200;CL=35" });
            beam.Variants.Add(new ClimateBeamVariant { ID = "v2", CoolingPower = 600 });
            // Selection is by position: index 0 is v1, so after reading, the selected variant has
            // cooling power 450.
            beam.SetSelectedVariantWithIndex(0);
            var list = new ProductsList { AirDevices = { new AirDevice { Class = "dSupplyType" }, beam } };

            var read = XmlSerializeUtils.DeserializeObject<ProductsList>(XmlSerializeUtils.SerializeObject(list));

            var readBeam = Assert.IsType<ClimateBeam>(read.AirDevices[1]);
            Assert.Equal("CB-1", readBeam.ProductCode);
            Assert.IsType<ClimateBeamVariant>(readBeam.Variants[0]);
            Assert.Equal(0, readBeam.GetSelectedVariantIndex());
            Assert.Equal(450, ((ClimateBeamVariant)readBeam.GetSelectedVariant()).CoolingPower);
            // 35 is the CL entry in v1's GeometryModelParams "L=1200;CL=35", read from the
            // selected variant.
            Assert.Equal(35, readBeam.GetCollarLengthFromQmodelParams());
            Assert.True(readBeam.IsCoolingBeamType());
            // The plain air device has no variants added, so no selected variant exists for it.
            Assert.False(read.AirDevices[0].SelectedVariantExists());
        }

        [Fact]
        public void HoodModulesReadTheirSizeFromTheModelParameters()
        {
            var hood = new Hood { ProductCode = "KH-2400" };
            hood.HoodModules.Add(new HoodModule { ProductCode = "KH-1200+100l/s", QModelParameters = "PL=100;WDT=1200;DPT=900;HGT=450;ENR=2;ESZ=160;SNR=0", ExtractAirFlow = 200 });
            hood.HoodModules.Add(new HoodModule { ProductCode = "KH-1200", QModelParameters = "WDT=1200;DPT=900;HGT=450;ENR=1;ESZ=200;SNR=1;SSZ=125", SupplyAirFlow = 150, HoodSeparators = new List<HoodSeparator> { new HoodSeparator { SeparatorType = "FT", Number = 2 } } });

            var read = XmlSerializeUtils.DeserializeObject<Hood>(XmlSerializeUtils.SerializeObject(hood));
            read.UserCode = "KITCHEN01";

            // 2500 matches the two 1200 module widths plus the first module's PL=100; the second
            // module has no PL.
            Assert.Equal(2500, read.WidthWithExtensions);
            // The first module has SNR=0 and no SSZ, so its supply size is 0, while the second
            // module's SSZ=125 gives 125.
            Assert.Equal(0, read.HoodModules[0].SupplyConnSize);
            Assert.Equal(125, read.HoodModules[1].SupplyConnSize);
            // ProductCodeAddin drops the "+100l/s" suffix from the first module's code.
            Assert.Equal("KH-1200", read.HoodModules[0].ProductCodeAddin);
            Assert.Equal(2, read.HoodModules[1].HoodSeparators[0].Number);
            // From user code KITCHEN01, the final 1 gives way to E plus the module number for
            // extracts (KITCHEN0E1, KITCHEN0E2) and to S plus the number for the second module's
            // supply (KITCHEN0S2).
            Assert.Equal(new[] { "KITCHEN0E1", "KITCHEN0E2", "KITCHEN0S2" }, new[] { read.HoodModules[0].UserCodeExtract, read.HoodModules[1].UserCodeExtract, read.HoodModules[1].UserCodeSupply });
            Assert.Equal("dExtractType;dSupplyType", read.StatisticsProductClass());
            // Only the second module sets a supply flow, so the total is its 150.
            Assert.Equal(150, read.SupplyTotalFlow);
        }
    }
}
