/*
 * Holds the settings used for an import (installation height, lowest hood edge, user code, chosen
 * supply and extract systems) and stores them under one fixed per-user registry key.
 * SaveToRegistry writes these values and GetDefaultsFromRegistry reads them back. Reading parses
 * the heights and looks up each stored title in the system lists the caller passes in. ProductCode
 * and InsertTexting are not stored by either method.
 */
using Microsoft.Win32;
using Welvidor.PluginService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarania.Application.Model
{
    public class ImportInfo
    {
        private const string userRoot = "HKEY_CURRENT_USER";
        private const string subkey = "Software\\Brarania\\Brarania\\General\\Settings";
        /// <summary>
        /// Full key path, with the hive name first, as Registry.SetValue and Registry.GetValue
        /// expect it.
        /// </summary>
        private const string keyName = userRoot + "\\" + subkey;
        private const string Installation_Height_RegValueName = "InstHeight_mm";
        private const string LowestEdgeOfTheHood_RegValueName = "LowestEdgeOfTheHood_mm";
        private const string UserCode_RegValueName = "UserCode";
        private const string SupplySystemRegValueName = "SupplySystemTitle";
        private const string ExtractSystemRegValueName = "ExtractSystemTitle";
        public BelviLixSystem supplySystem { get; set; }
        public BelviLixSystem extractSystem { get; set; }
        public double InstallationHeight_mm { get; set; }
        public double LowestEdge_mm { get; set; }
        public string UserCode { get; set; }
        public string ProductCode { get; set; }
        public bool InsertTexting { get; set; }

        public ImportInfo()
        {
            
        }

        /// <summary>
        /// The doubles are written in their string form, which is why the reader casts them to
        /// string and parses them. Every exception is caught, so a failure partway through, such as
        /// a null system, leaves the later values unwritten and nothing reaches the caller.
        /// </summary>
        public void SaveToRegistry()
        {
            try
            {
                Registry.SetValue(keyName, Installation_Height_RegValueName, InstallationHeight_mm);
                Registry.SetValue(keyName, LowestEdgeOfTheHood_RegValueName, LowestEdge_mm);
                Registry.SetValue(keyName, UserCode_RegValueName, UserCode);
                Registry.SetValue(keyName, SupplySystemRegValueName, supplySystem.Title);
                Registry.SetValue(keyName, ExtractSystemRegValueName, extractSystem.Title);
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// If the key itself is absent, GetValue returns null, so UserCode becomes null and each
        /// height parses to 0.
        /// </summary>
        public void GetDefaultsFromRegistry(List<BelviLixSystem> supplysystems, List<BelviLixSystem> extractSystems)
        {
            try
            {
                UserCode = (string)Registry.GetValue(keyName, UserCode_RegValueName, "");
                string instHeightStr = (string)Registry.GetValue(keyName, Installation_Height_RegValueName, "0");
                double instHeigth = 0;
                // The TryParse result is ignored: text that can't be parsed leaves 0 in the out
                // variable, so the height becomes 0.
                double.TryParse(instHeightStr, out instHeigth);
                InstallationHeight_mm = instHeigth;
                instHeightStr = (string)Registry.GetValue(keyName, LowestEdgeOfTheHood_RegValueName, "0");
                instHeigth = 0;
                double.TryParse(instHeightStr, out instHeigth);
                LowestEdge_mm = instHeigth;
                string supString = (string)Registry.GetValue(keyName, SupplySystemRegValueName, "");
                // Titles must match exactly. When no item matches, the current system property is
                // kept rather than cleared.
                var supSystem = supplysystems.Where(item => item.Title == supString).FirstOrDefault();
                if (supSystem != null)
                    supplySystem = supSystem;
                string extString = (string)Registry.GetValue(keyName, ExtractSystemRegValueName, "");
                var extSystem = extractSystems.Where(item => item.Title == extString).FirstOrDefault();
                if(extSystem != null)
                    extractSystem = extSystem;
            }
            catch (Exception ex)
            {

            }
        }
    }
}
