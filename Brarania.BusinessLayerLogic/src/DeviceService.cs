/*
 * Loads air devices from the product database through a QpdService built for the Brarania plugin.
 * Family lists are chosen by air side: extract uses grille groups and any other side uses diffuser
 * groups. Each returned DeviceInfo is stamped with that air side. Sizes for a chosen family are
 * fetched by its server ID and inherit the family's air side, so callers pass a family obtained
 * from GetAllDeviceFamilies.
 */
using System;
using System.Collections.Generic;
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;
using System.Linq;

namespace Brarania.BusinessLayerLogic
{
    public class DeviceService
    {
        public readonly QpdService QpdServiceImpl;
        public IErrorHandler m_ErrorHandler;

        public DeviceService(IErrorHandler errHandler)
        {
            m_ErrorHandler = errHandler;
            QpdServiceImpl = new QpdService(m_ErrorHandler, "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");
        }

        public List<DeviceInfo> GetAllDeviceFamilies(eAirSide airside)
        {
            // Airside is written onto every item after loading, so it reflects the requested side
            // rather than anything stored on the product.
            List<DeviceInfo> deviceFamilies = QpdServiceImpl.GetAllOfType<DeviceInfo, ProductItem>(GetallDeviceQpdFamilies(airside), false, true);
            deviceFamilies.ForEach(item => item.Airside = airside);


            // Each key is a bool and false sorts before true, so each listed code goes after the
            // ones listed below it, which gives the reverse of the listed order. Unlisted codes
            // come first and keep their original relative order, because OrderBy is stable.
            // Example: [RV, Cyklotec, X] becomes [X, Cyklotec, RV], and RV always ends up last.
            List<DeviceInfo> reorderedList = deviceFamilies
                                     .OrderBy(d => d.ProductCode == "RV")
                                     .ThenBy(d => d.ProductCode == "RH")
                                    .ThenBy(d => d.ProductCode == "FHC-5025-Circular")
                                    .ThenBy(d => d.ProductCode == "FHC-5025-Rect")
                                    .ThenBy(d => d.ProductCode == "FHC-5050-Circular")
                                    .ThenBy(d => d.ProductCode == "FHC-5050-Rect")
                                    .ThenBy(d => d.ProductCode == "FHV-5025-Circular")
                                    .ThenBy(d => d.ProductCode == "FHV-5025-Rect")
                                    .ThenBy(d => d.ProductCode == "FHV-5050-Circular")
                                    .ThenBy(d => d.ProductCode == "FHV-5050-Rect")
                                    .ThenBy(d => d.ProductCode == "Exhaust spigot")
                                    .ThenBy(d => d.ProductCode == "UV Safe Cyklotec")
                                    .ThenBy(d => d.ProductCode == "Cyklotec")
                                    .ThenBy(d => d.ProductCode == "Extract air grille")
                                    .ToList();
            return reorderedList;
        }
        public List<DeviceInfo> GetAllDeviceSizesForFamily(DeviceInfo family)
        {
            // Copies Airside from the family because the size records are loaded without it.
            List<DeviceInfo> allDevices = QpdServiceImpl.GetAllOfType<DeviceInfo, ProductSize>(GetAllQpdProductSizes(family.QpdServerID), false, true);
            allDevices.ForEach(item => item.Airside = family.Airside);
            return allDevices;
        }

        private List<ProductItem> GetallDeviceQpdFamilies(eAirSide airside)
        {
            QpdProductManager productManager = new QpdProductManager("Brarania");
            // Any air side other than Extract, supply included, falls through to DiffuserGroup.
            var neededPartClassID = airside == eAirSide.Extract ? partClassId.GrilleGroup : partClassId.DiffuserGroup;
            var productFamilies = productManager.GetProductFamilies(cat => (cat as ProductCategory).PartClassID == neededPartClassID, null);
            // We don't want the Exhaust spigot groups
            productFamilies = productFamilies.Where(product => !product.ID.Contains("Exhaust spigot *+*-*")).ToList();
            return productFamilies;
        }

   

        public List<ProductSize> GetAllQpdProductSizes(string pFamilyId)
        {
            // Builds a new manager on each call, so no product state is kept between calls.
            QpdProductManager productManager = new QpdProductManager("Brarania");
            return productManager.GetProductSizes(pFamilyId);
        }


        public void GetQAttribute(DeviceInfo device, string desc)
        {
        }
    }
}
