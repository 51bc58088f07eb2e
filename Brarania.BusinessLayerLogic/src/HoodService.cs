/*
 * Supplies hood data and the fixed option lists used when configuring hoods. Hood entities come
 * from the sizes of every ventilation-hood family whose product code contains HOOD, converted
 * through QpdService and then sorted by shape and hand. The material and system lists are built in
 * code. Each call returns a fresh list, so a caller can change its copy without affecting later
 * calls.
 */
using System;
using System.Collections.Generic;
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;
using System.Linq;

namespace Brarania.BusinessLayerLogic
{
    public class HoodService
    {
        public readonly QpdService QpdServiceImpl;
        public IErrorHandler m_ErrorHandler;

        public HoodService(IErrorHandler errHandler)
        {
            m_ErrorHandler = errHandler;
            QpdServiceImpl = new QpdService(m_ErrorHandler, "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");
        }


        public List<Hood> GetAllHoods()
        {
            List<Hood> hoods = QpdServiceImpl.GetAllOfType<Hood, ProductSize>(GetAllHoodProductSizes(), false, true);
             // Bool keys sort false first, so hoods with none of the flags come first, followed by
             // left-handed, then right-handed, and T-shaped hoods last. Each group is sorted by
             // ProductCode with the default string comparer.
             List<Hood> reorderedList = hoods.OrderBy(h => h.IsTShaped())
                                            .ThenBy(h => h.IsRightHanded())
                                            .ThenBy(h => h.IsLeftHanded())
                                            .ThenBy(h => h.ProductCode)
                                            .ToList();
            return reorderedList;
        }

        public List<ProductSize> GetAllHoodProductSizes()
        {
            QpdProductManager productManager = new QpdProductManager("Brarania");
            // The family cast uses as, so a non-family item gives null and the ProductCode access
            // throws.
            List<ProductItem> productFamilies = productManager.GetProductFamilies(citem => citem.PartClassID == partClassId.VentilationHood,
                                                                            fitem => (fitem as ProductFamily).ProductCode.Contains("HOOD"));
            
            List<ProductSize> productSizes = new List<ProductSize>();
            foreach (var family in productFamilies) productSizes.AddRange(productManager.GetProductSizes(family as ProductFamily));


            return productSizes;
        }

        public List<Material> GetlAllMaterials()
        {
            // The same label can carry different IDs in different lists, for example rust proof
            // steel is 1 here and 82 in the side and roof lists, so callers must use the list that
            // matches the part.
            List<Material> materials = new List<Material>()
            {
                new Material() {ID = 1, MaterialUIstring = "rust proof steel"},
                new Material() {ID = 2, MaterialUIstring = "glass"}
            };

            return materials;
        }

        public List<Material> GetlAllMaterialsForSides()
        {
            List<Material> materials = new List<Material>()
            {
                new Material() {ID = 82, MaterialUIstring = "rust proof steel"},
                new Material() {ID = 71, MaterialUIstring = "glass"}
            };

            return materials;
        }
        public List<Material> GetlAllMaterialsForRoof()
        {
            List<Material> materials = new List<Material>()
            {
                new Material() {ID = 69, MaterialUIstring = "aluminum"},
                new Material() {ID = 82, MaterialUIstring = "rust proof steel"}
            };


            return materials;
        }

        public List<string> GetAllSystems()
        {
            // A fixed list of three names, rebuilt on each call.
            List<string> systems = new List<string>()
            {
                "Test system 1",
                "Test system 2",
                "Test system 3"
            };

            return systems;
        }
    }
}
