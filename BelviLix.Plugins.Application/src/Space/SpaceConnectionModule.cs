/*
 * Gives space-related connection modules virtual defaults that derived classes override: the
 * operations return a new empty SpaceProject, the remote lookups return null or false, and the
 * view and upload methods do nothing. Two concrete helpers deal with failed products. One shows
 * FailedProductsView and reports whether the user confirmed it. The other removes the given
 * devices from the project's AirDevices list and removes their instances from every space on every
 * floor.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Application.Space
{
    public abstract class SpaceConnectionModule : VentilationConnectionModule
    {
        public virtual SpaceProject StartDesignRoomsOperation(System.Version pluginVersion, string applicationName, SpaceProject spaceProject)
        {
            return new SpaceProject();
        }

        public virtual SpaceProject StartEditRoomOperation(System.Version pluginVersion, string applicationName, SpaceProject spaceProject, List<BelviLixProjectSystem> selectedSystems = null)
        {
            return new SpaceProject();
        }

        public virtual void ViewRoomAirDistribution(System.Version pluginVersion, string applicationName, SpaceProject spaceProject, List<BelviLixProjectSystem> selectedSystems = null)
        {
        }

        public virtual void ViewRoom(System.Version pluginVersion, string applicationName, SpaceProject spaceProject, RoomSettings roomSettings)
        {
        }

        public virtual void ViewRoomSound(System.Version pluginVersion, string applicationName, SpaceProject spaceProject, RoomSettings roomSettings)
        {
        }

        public virtual void ViewProduct(System.Version pluginVersion, string appName, AirDevice device)
        {
        }

        public virtual void ViewProductSound(System.Version pluginVersion, string appName, AirDevice device)
        {
        }

        public virtual void UploadSpaces(string platform, System.Version pluginVersion, string applicationName, string projectId, SpaceProject spaceProject, string username, string password, VentilationApplication ventilationApplication)
        {
        }

        /// <summary>
        /// The default returns a null Task rather than a Task that yields null, so a caller has to
        /// check for null before awaiting it.
        /// </summary>
        public virtual System.Threading.Tasks.Task<SpaceProject> GetSpacesFromRoomVisualizationTool(string username, string password, string projectId)
        {
            return null;
        }

        public virtual bool SelectionToolProjectExists(string projectId)
        {
            return false;
        }

        /// <summary>
        /// Shows the error view for failed products
        /// </summary>
        public bool ShowErrorViewForFailedProducts(List<FailedProduct> failedProducts)
        {
            try
            {
                var redownloadProductsView = new FailedProductsView(failedProducts);

                // ShowDialog returns a nullable bool, and GetValueOrDefault turns a null result
                // into false, so only an explicit true result makes this method return true.
                if (redownloadProductsView.ShowDialog().GetValueOrDefault())
                {
                    return true;
                }
            }
            catch (System.Exception exception)
            {
                // An exception while building or showing the view is shown in a message box and
                // counts as not confirmed.
                System.Windows.MessageBox.Show(exception.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Removes failed products from project
        /// </summary>
        public bool RemoveProductsFromProject(SpaceProject project, List<AirDevice> productsToRemove)
        {
            // This stays true only if every device was found in project.AirDevices and every
            // matched instance was removed; a device missing from that list makes it false, but
            // its instances are still removed from the spaces.
            bool operationSuccess = true;
            //Go through all products and remove them
            foreach (var productToRemove in productsToRemove)
            {

                //Remove Refs from products on project level
                if (!project.AirDevices.Remove(productToRemove))
                    operationSuccess = false;

                //Remove refs from spaces
                foreach (var floor in project.Floors)
                {
                    foreach (var space in floor.SpaceList)
                    {
                        // Instances are matched by FamilyId against the device ID and copied into
                        // a separate list first, so removing them from ProductInstances does not
                        // change the list being enumerated; for example, two instances whose
                        // FamilyId equals the ID are both removed.
                        List<ProductInstance> products = space.ProductInstances.FindAll(prodInst => prodInst.FamilyId == productToRemove.ID);
                        if (products.Count > 0)
                        {
                            foreach (var product in products)
                            {
                                if (!space.ProductInstances.Remove(product))
                                    operationSuccess = false;
                            }
                        }
                    }
                }
            }
            return operationSuccess;
        }

    }
}
