/*
 * Supplies sample XML for trying the connection module without the web page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.CalteRia.ConnectionModule
{
    public class TestBench
    {
       

        public string GenerateDummyRoofCowlXML()
        {
            // Returns an empty string as sample cowl XML.
            return "";
        }

        public string GenerateDummyCombinationRoofCowlXML()
        {
            return "";
        }

        public string GenerateDummySilencerXML()
        {
            // Builds one silencer with a single product code and one variant at air flow 500, then
            // serializes it to the XML form that the silencer insert path deserializes.
            var silencer = new Silencer();
            silencer.Class = "dSilencerType";
            silencer.UserCode = "CWT";
            silencer.ProductCodes = new List<ProductCode>();
            silencer.ProductCodes.Add(new ProductCode
            {
                Area = "ALL",
                Value = "LFIK-1-1200"
            });
            AirDeviceVariant variant = new AirDeviceVariant();
            variant.ProductCodes = new List<ProductCode>();
            variant.ProductCodes.Add(new ProductCode
            {
                Area = "ALL",
                Value = "LFIK-1-400-1700-1200-1"
            });

            variant.AirFlow = 500;
            silencer.Variants = new List<AirDeviceVariant>();
            silencer.Variants.Add(variant);

            return XmlSerializeUtils.SerializeObject(silencer);
        }

        public string readTestFileXml(string filePath)
        {
            // Reads the whole file as one string, the same form the dialog returns.
            return File.ReadAllText(filePath);
        }
    }
}
