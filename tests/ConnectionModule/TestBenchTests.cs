using BelviLix.Plugins;
using BelviLix.Plugins.CalteRia.ConnectionModule;
using BelviLix.Plugins.Models.Ventilation;
using Xunit;

namespace Plugins.Tests.ConnectionModule
{
    public class TestBenchTests
    {
        // The dummy silencer XML stands for what the selection tool hands back; StartInsertSilencerOperation
        // reads such XML into a Silencer with the same deserialiser.
        [Fact]
        public void DummySilencerXmlReadsBackAsTheSilencer()
        {
            string xml = new TestBench().GenerateDummySilencerXML();

            var silencer = XmlSerializeUtils.DeserializeObject<Silencer>(xml);

            Assert.Contains("<silencer", xml);
            Assert.Equal("dSilencerType", silencer.Class);
            Assert.Equal("CWT", silencer.UserCode);
            Assert.Equal("LFIK-1-1200", silencer.ProductCode);
            var variant = Assert.Single(silencer.Variants);
            Assert.Equal("LFIK-1-400-1700-1200-1", variant.ProductCode);
            Assert.Equal(500, variant.AirFlow);
        }
    }
}
