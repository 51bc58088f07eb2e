/*
 * Loads box- and cylinder-shaped obstacle parts from the ventilation-hood categories and sets each
 * one's geometry type from its product code. Sizes are collected from two separate family queries,
 * boxes first and then cylinders, and converted into Obstacle entities through QpdService.
 */
using System;
using System.Collections.Generic;
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;
using System.Linq;

namespace Brarania.BusinessLayerLogic
{
    public class OtherPartService
    {
        public readonly QpdService QpdServiceImpl;
        public IErrorHandler m_ErrorHandler;

        public OtherPartService(IErrorHandler errHandler)
        {
            m_ErrorHandler = errHandler;
            QpdServiceImpl = new QpdService(m_ErrorHandler, "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");
        }

        public List<Obstacle> GetAllOtherParts()
        {
            List<Obstacle> obstacles = QpdServiceImpl.GetAllOfType<Obstacle, ProductSize>(GetAllOtherPartSizes(), false, true);
            // Example: BOX-300 becomes Rectangular and CYLINDER-200 becomes Circular. The families
            // are selected with Contains but this test uses StartsWith, so a code with BOX
            // anywhere but the start is marked Circular.
            obstacles.ForEach(o => o.GeometryType = o.ProductCode.StartsWith("BOX") ? eGeometryType.Rectangular : eGeometryType.Circular );
            return obstacles;
        }

        private List<ProductSize> GetAllOtherPartSizes()
        {
            QpdProductManager productManager = new QpdProductManager("Brarania");
            // Both queries share the same category filter. A family whose code contains both BOX
            // and CYLINDER matches both, and its sizes are added twice.
            List<ProductItem> productFamilies1 = productManager.GetProductFamilies(citem => citem.PartClassID == partClassId.VentilationHood,
                                                                            e => ((ProductFamily)e).ProductCode.Contains("BOX"));

            List<ProductItem> productFamilies = productManager.GetProductFamilies(citem => citem.PartClassID == partClassId.VentilationHood,
                                                                            e => ((ProductFamily)e).ProductCode.Contains("CYLINDER"));

            List<ProductSize> productSizes = new List<ProductSize>();
            foreach (var family in productFamilies1) 
            {
                productSizes.AddRange(productManager.GetProductSizes(family as ProductFamily)); 
            }
            // Running the cylinder loop second puts all box sizes ahead of cylinder sizes in the
            // result.
            foreach (var family in productFamilies) 
            {
                productSizes.AddRange(productManager.GetProductSizes(family as ProductFamily)); 
            }
            return productSizes;
        }
    }
}
