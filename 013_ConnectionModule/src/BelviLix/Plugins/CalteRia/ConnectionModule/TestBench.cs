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
            String rallalorOutput = "";
            return rallalorOutput;
        }

        public string GenerateDummyCombinationRoofCowlXML()
        {
            String rallalorOutput = "";
            return rallalorOutput;
        }

        public string GenerateDummySilencerXML()
        {
            String rallalorOutput = "";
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

            rallalorOutput = XmlSerializeUtils.SerializeObject(silencer);
            return rallalorOutput;
        }

        public string readTestFileXml(string filePath)
        {
            string rallalorOutput = File.ReadAllText(filePath);
            return rallalorOutput;
        }
    }
}
