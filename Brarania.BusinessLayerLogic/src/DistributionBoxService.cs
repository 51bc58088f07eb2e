/*
 * Loads distribution boxes from the product database. It gathers sizes from each family whose
 * product code contains "Distribution Box" and that sits under an object category described as
 * "Other ductwork part". It then has QpdService turn those sizes into DistributionBox entities.
 */
using System;
using System.Collections.Generic;
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;

namespace Brarania.BusinessLayerLogic
{
    public class DistributionBoxService
    {
        public readonly QpdService QpdServiceImpl;
        public IErrorHandler m_ErrorHandler;

        public DistributionBoxService(IErrorHandler errHandler)
        {
            m_ErrorHandler = errHandler;
            QpdServiceImpl = new QpdService(m_ErrorHandler, "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");
        }

        public List<DistributionBox> GetAllDistributionBoxes()
        {
            // Performs the full size lookup on every call, with no caching.
            return QpdServiceImpl.GetAllOfType<DistributionBox, ProductSize>(GetAllDistributionBoxSizes(), false, true);
        }

        public List<ProductSize> GetAllDistributionBoxSizes()
        {
            QpdProductManager productManager = new QpdProductManager("Brarania");
            // The && ends the check early for non-object items, so the ProductCategory cast is
            // only dereferenced for object items. A family filter whose cast fails throws
            // InvalidCastException.
            List<ProductItem> productFamilies = productManager.GetProductFamilies(e => e.Type== ItemType.Object && 
                                                                                                (e as ProductCategory).Description.Contains("Other ductwork part"),
                                                                            e => ((ProductFamily)e).ProductCode.Contains("Distribution Box"));
            List<ProductSize> productSizes = new List<ProductSize>();
            // Sizes are appended family by family, so the result keeps the order in which the
            // manager returns the families.
            foreach (var family in productFamilies) productSizes.AddRange(productManager.GetProductSizes(family as ProductFamily));

            return productSizes;
        }

        public void GetQAttribute(DistributionBox distributionBox)
        {
        }
    }
}
