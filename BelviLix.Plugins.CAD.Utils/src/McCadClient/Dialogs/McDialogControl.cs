using System.Collections.Generic;
using System.Globalization;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.McCadClient.Dialogs
{
    /// <summary>
    /// The values that the MEP CAD application's insert dialog opens with, by control name, taken
    /// from the product being inserted.
    /// </summary>
    public static class McDialogControl
    {
        public static Dictionary<string, string> DialogUserControls { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Fills the controls from the product: its product code and installation, and for an air
        /// device the system, air flow (l/s) and height of its selected variant.
        /// </summary>
        public static void SetDialogDefaultValues(DBCommon productModel)
        {
            DialogUserControls["ProductCode"] = productModel.GetProductCodeAll();
            DialogUserControls["InstallationDefinition"] = productModel.InstallationDefinition ?? string.Empty;
            AirDeviceVariant variant = (productModel as AirDevice)?.GetSelectedVariant();
            if (variant != null)
            {
                DialogUserControls["SystemId"] = variant.SystemId ?? string.Empty;
                DialogUserControls["AirFlow"] = variant.AirFlow.ToString(CultureInfo.InvariantCulture);
                DialogUserControls["Offset"] = variant.Offset.ToString(CultureInfo.InvariantCulture);
            }
        }

        public static Dictionary<string, string> Get()
        {
            return DialogUserControls;
        }
    }
}
