/*
 * Lets the user pick objects in the CAD drawing and holds them as one ProductPackage. The Contains
 * checks then report which kinds of product the package holds. Each selection replaces the
 * previous package rather than adding to it. The QPD service is built once in the constructor with
 * fixed plugin names.
 */
using Brarania.BusinessLayerEntities;
using Brarania.BusinessLayerLogic;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;
using System.Threading.Tasks;

namespace Brarania.Application.ViewModels
{
    /// <summary>
    /// For editing a placed Brarania object: the user selects objects in the drawing, and those
    /// carrying Brarania data, with their handles, form ProductPackage.
    /// </summary>
    public class EditViewModel : ViewmodelBase
    {
        private readonly QpdService qpdService;

        public EditViewModel()
        {
            qpdService = new QpdService(m_ErrorHandler, "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");
            ProductPackage = new ProductPackage();
        }

        public ProductPackage ProductPackage { get; private set; }

        public void SelectObjectFromCAD()
        {
            // The scheduler comes from the calling thread's synchronization context, so this must
            // run on the UI thread. FromCurrentSynchronizationContext throws
            // InvalidOperationException when the thread has no context.
            TaskScheduler uiSyncContext = TaskScheduler.FromCurrentSynchronizationContext();
            // A fresh package comes first, so if the selection call throws, the package is left
            // empty rather than still holding the earlier selection.
            ProductPackage = new ProductPackage();
            ProductPackage.products.AddRange(qpdService.SelectQpdProductFromAutocad(new BraraniaSelializer<QPDProduct>(), uiSyncContext));
        }

        public bool ContainsHood() => ProductPackage.GetAllHoods().Count > 0;

        public bool ContainsSupplyDevice() => ProductPackage.GetAllDevicesOfAirside(eAirSide.Supply).Count > 0;

        public bool ContainsExtractDevice() => ProductPackage.GetAllDevicesOfAirside(eAirSide.Extract).Count > 0;

        public bool ContainsLight() => ProductPackage.GetAllLights().Count > 0;

        public bool ContainsDistributionBox() => ProductPackage.GetAllDistributionBoxes().Count > 0;

        public bool ContainsOtherPart() => ProductPackage.GetAllOtherParts().Count > 0;

        /// <summary>
        /// Empty because this view has no picture to draw.
        /// </summary>
        public override void DrawPicture()
        {
        }
    }
}
