using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Services
{
    /// <summary>
    /// Contract for reading and selecting spaces and for placing, updating, replacing and deleting
    /// air devices inside them.
    /// </summary>
    public abstract class SpaceService
    {
        /// <summary>
        /// Method to fetch Space info from designers Active Mechanical project
        /// </summary>
        /// <returns></returns>
        public virtual SpaceProject ReadSpacesFromActiveProject()
        {
            // The default returns null. Callers must treat null as "no spaces read".
            return null;
        }

        /// <summary>
        /// User selects spaces from active mechanical model
        /// </summary>
        /// <param name="prompt"></param>
        /// <param name="singleOnly">When true, selection tool is forced to only select one space</param>
        /// <param name="selType"></param>
        /// <param name="roomHeight">Height to assign to space object when space is created</param>
        /// <param name="allowedRoomShapes">Shape types that are allowed for space creation. The default value i.e., AllLines.</param>
        /// <param name="showErrorMessageForDisallowedShapes">To switch MessageBox that informs which inner room shapes are not allowed to show. Default is off.</param>
        /// <returns></returns>
        public abstract SpaceProject SpaceSelection(string prompt, bool singleOnly = false, RoomSelectionType selType = RoomSelectionType.MEPSpaceSelection, double roomHeight = 0, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.AllLines,
                                                    bool showErrorMessageForDisallowedShapes = false);

        /// <summary>
        /// Method to place an air device product instance and add the instance to product instance package.
        /// </summary>
        /// <param name="space">Mandatory Space object to be added to the project.</param>
        /// <param name="airDevice">AirDevice object that is needed to fetch the package element id and name.</param>
        /// <param name="productInstance">Product instance to be placed to the Space model.</param>
        /// <param name="ventilationService">Ventilation service that is needed to fetch information about the level of the space.</param>
        /// <returns></returns>
        public abstract string PlaceAirDevice(Space space, AirDevice airDevice, ProductInstance productInstance, VentilationService ventilationService);

        /// <summary>
        /// Method to update product instance.
        /// </summary>
        /// <param name="origInst">Original instance of product before the update operation</param>
        /// <param name="newInst">ProductInstance after the update operation. Location is updated. Angle isn't yet updated and this method will handle it.
        /// Element ids of space and new product instance are needed when this method is called so this method will fetch those if not specified.
        /// </param>
        /// <param name="newDevice">AirDevice taken for the original instance before the updating operation.</param>
        /// <param name="ventilationService">Method will fetch a second instance for this updated instance to properly angle the unit</param>
        /// <param name="space">Space object to which new product instance will be added.</param>
        public abstract string UpdateDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice, VentilationService ventilationService, Space space);

        /// <summary>
        /// Method to replace original product instance with new product instance.
        /// </summary>
        /// <param name="space">Space where to place new device</param>
        /// <param name="origInstance">Original instance that need to replaced</param>
        /// <param name="newInstance">Product instance to be inserted</param>
        /// <param name="newDevice">AirDevice to be placed</param>
        /// <param name="ventilationService">Service used for inserting the device</param>
        /// <returns></returns>
        public abstract string ReplaceDevice(Space space, ProductInstance origInstance, ProductInstance newInstance, AirDevice newDevice, VentilationService ventilationService);

        /// <summary>
        /// Deletes a single airdevice instance;
        /// </summary>
        /// <param name="space">Space used to identify spaceproject that contains instance that needs to be deleted</param>
        /// <param name="productInstance">Instance needed for the hvacservice to identify instance that needs to be deleted</param>
        /// <returns></returns>
        public abstract bool DeleteDevice(Space space, ProductInstance productInstance);

        /// <summary>
        /// Shows insert products view on which user can select which pieces they would like to insert.
        /// </summary>
        /// <param name="customerSpaceProject">Space project instance which contains product packages</param>
        /// <returns>True if user pressed insert and false if cancel button was pressed</returns>
        public abstract bool ShowInsertProductsView(SpaceProject customerSpaceProject, object viewConfig = null, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null);
    }
}
