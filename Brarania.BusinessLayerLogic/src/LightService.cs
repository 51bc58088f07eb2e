/*
 * Loads lights from the product database and fills in per-light details on request. Lights come
 * from the sizes of every family whose product code contains Lamp, under object categories
 * described as Luminaire, and are converted through QpdService. GetQAttribute is a separate call
 * that adds the light source afterwards, so lights returned by GetAllLights have no LightSource
 * until it is called.
 */
using System;
using System.Collections.Generic;
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;

namespace Brarania.BusinessLayerLogic
{
    public class LightService
    {
        public readonly QpdService QpdServiceImpl;
        public IErrorHandler m_ErrorHandler;

        public LightService(IErrorHandler errHandler)
        {
            m_ErrorHandler = errHandler;
            QpdServiceImpl = new QpdService(m_ErrorHandler, "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");
        }

        public List<Light> GetAllLights()
        {
            // Runs the whole size lookup on every call.
            return QpdServiceImpl.GetAllOfType<Light, ProductSize>(GetAllLightProductSizes(), false, true);
        }

        public List<ProductSize> GetAllLightProductSizes()
        {
            QpdProductManager productManager = new QpdProductManager("Brarania");
            List<ProductItem> productFamilies = productManager.GetProductFamilies(e => e.Type== ItemType.Object && 
                                                                                        (e as ProductCategory).Description.Contains("Luminaire"),
                                                                            e => ((ProductFamily)e).ProductCode.Contains("Lamp"));
            List<ProductSize> productSizes = new List<ProductSize>();
            // Sizes are appended in family order, so the list groups the sizes of each family
            // together.
            foreach (var family in productFamilies) productSizes.AddRange(productManager.GetProductSizes(family as ProductFamily));


            return productSizes;
        }

        public void GetQAttribute(Light light)
        {
            QpdProductManager productManager = new QpdProductManager("Brarania");

            // Changes the passed light in place and returns nothing. The attribute is looked up by
            // the light's server ID and product code under the name "Light source".
            light.LightSource = productManager.GetQattribute(light.QpdServerID, light.ProductCode, "Light source");
        }
    }
}
