/*
 * Loads a product picture as a memory stream and stores it on the product's Image. The picture is
 * requested from the BraraniaTemps plugin with parameters the product builds itself and an option
 * to show dimension lines.
 */
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;

namespace Brarania.BusinessLayerLogic
{
    public class ServiceUtils
    {
        public void GetPicture<T>(T product, bool showDimLines, bool GetAsMemoryStream = true) where T : QPDProduct
        {
            QpdProductManager productManager = new QpdProductManager("Brarania");
            
            // When GetAsMemoryStream is false nothing happens, and Image keeps its earlier value.
            if (GetAsMemoryStream) product.Image = productManager.GetPictureAsMemoryStream(product.QpdServerID, "BelviLix plugin for BraraniaTemps", product.GenerateQPDParams(), showDimLines);
        }
    }
}
