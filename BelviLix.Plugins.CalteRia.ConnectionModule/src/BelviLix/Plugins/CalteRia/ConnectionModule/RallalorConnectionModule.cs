/*
 * Lets the user pick ventilation products on a web page shown in a modal dialog, then turns the
 * XML the page returns into model objects. The cowl path builds a query URL and deserializes the
 * returned package. It marks each device as backed by the database and gives the package user
 * codes. It then copies each device's product, geometry and variant records from the product
 * database into a stream stored on that device. The silencer path builds a URL from duct data and
 * returns the deserialized silencer or null. In the cowl path, any failure, database lookups
 * included, ends in an error message box and a null result.
 */
using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.Text;
 using System.Windows;
 using System.Windows.Controls;
using System.Windows.Documents;
using EO.WebBrowser;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Application.EssentialObjects;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using Application = System.Windows.Application;
using Random = System.Random;

namespace BelviLix.Plugins.CalteRia.ConnectionModule
{
    /// <summary>
    /// Class RallalorConnectionModule
    /// </summary>
    public class RallalorConnectionModule : VentilationConnectionModule
    {
        /// <summary>
        /// Overrides StartInsertOperation
        /// </summary>
        /// <param name="pluginVersion"></param>
        /// <param name="applicationName"></param>
        /// <param name="operation"></param>
        /// <returns>AirDevice</returns>
        public override AirDevice StartInsertOperation(Version pluginVersion, string applicationName,
            int operation)
        {
            // Ignores all its arguments and returns a new, unfilled device; the cowl selection
            // goes through the package method below.
            return new AirDevice();
        }


        /// <summary>
        /// Overrides StartAirDevicePackageInsertOperation
        /// </summary>
        /// <param name="roofHoodType">roofHoodType</param>
        /// <param name="viewOnly">viewOnly</param>
        /// <returns>AirDevicePackage</returns>
        public override AirDevicePackage StartAirDevicePackageInsertOperation(RoofHoodType roofHoodType,
            bool viewOnly)
        {
           string rallalorOutput = string.Empty;
            try
            {
                InitializeTLS();

                var platformSettings = PlatformSettings.Get();
                // The platform letter is A when IsAutoCad is set, else B when IsBricsCad is set,
                // otherwise R, so IsAutoCad wins if both flags are true.
                var platform = platformSettings.IsAutoCad ? "A" : platformSettings.IsBricsCad ? "B" : "R";
                var pluginver = CustomerSpecificData.PluginAppVersion.ToIntegerType();



                // With a plugin version value of 12 the URL becomes
                // <base>/cowls?platform=A&pluginVer=12&belvilixVer=<BelviLix version>&mode=IC; the
                // values are appended without URL encoding.
                StringBuilder sb = new StringBuilder(CustomerSpecificData.WebApplicationUrl);
                sb.Append($"/cowls");
                sb.Append($"?platform={platform}");
                sb.Append($"&pluginVer={pluginver}");
                sb.Append($"&belvilixVer={platformSettings.BelviLixVersion}");
                sb.Append($"&mode=IC");
                var viewRallalor = new RallalorView(sb.ToString());
                // GetValueOrDefault turns a null result into false, so a package is read only when
                // the view set DialogResult to true on InsertProduct; any other close returns
                // null.
                if (viewRallalor.ShowDialog().GetValueOrDefault())
                {
                    rallalorOutput = viewRallalor.RallalorOutput;

                    var airDevicePackage = XmlSerializeUtils.DeserializeObject<AirDevicePackage>(rallalorOutput);
                    // Each device is flagged as present in the database and its first variant is
                    // selected; a device with no variants makes First throw, which lands in the
                    // catch below.
                    foreach (var device in airDevicePackage.Devices)
                    {
                        device.SetDatabaseExistence(true);
                        device.Variants.First().Select();
                    }

                    if (airDevicePackage.IncludesRoofInletPart)
                    {
                        airDevicePackage.Inlet.SetDatabaseExistence(true);
                        airDevicePackage.Inlet.Variant.Select();
                    }

                    // Next excludes its upper bound, so nameId has seven digits, from 1000000 to
                    // 9999998. With 4821937, a package without a user code gets BRH4821937, and
                    // its inlet, if present and uncoded, gets BRI4821937. Codes already sent by
                    // the page are kept.
                    var nameId = new Random().Next(1000000, 9999999);
                    if (string.IsNullOrEmpty(airDevicePackage.UserCode))
                        airDevicePackage.UserCode = $"BRH{nameId}";
                    if (airDevicePackage.IncludesRoofInletPart && string.IsNullOrEmpty(airDevicePackage.InletUserCode))
                        airDevicePackage.InletUserCode = $"BRI{nameId}";

                    // Runs after the user codes are set and before the package is returned; any
                    // exception it throws for a missing record or geometry is caught below.
                    CopyDevicePackageProductRecordsToQpdStream(airDevicePackage);

                    return airDevicePackage;
                }

                return null;
            }
            //Catch an exception so that the user receives a notification of the SW malfunction 
            catch (Exception ex)
            {
                // The title joins the application name with the plugin version formatted with
                // dots; after the box closes, the method falls through to return null.
                var errorMessageBoxText = "Insert operation failed." + Environment.NewLine + ex.Message;
                var messageBoxTitle = CustomerSpecificData.ApplicationName + " " +
                                      CustomerSpecificData.PluginAppVersion.ToStringType(".");
                MessageBox.Show(errorMessageBoxText, messageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }


        /// <summary>
        /// Overrides StartInsertSilencerOperation
        /// </summary>
        /// <param name="pluginVersion"></param>
        /// <param name="applicationName"></param>
        /// <param name="ductData"></param>
        /// <returns>Silencer</returns>
        public override Silencer StartInsertSilencerOperation(Version pluginVersion, string applicationName,
            DuctData ductData)
        {
            try
            {
                var platformSettings = PlatformSettings.Get();
                var platform = platformSettings.IsAutoCad ? "A" : platformSettings.IsBricsCad ? "B" : "R";

                StringBuilder sb = new StringBuilder(CustomerSpecificData.WebApplicationUrl);
                sb.Append($"/silencers");
                sb.Append($"?platform={platform}");
                sb.Append($"&mode=IS");
                sb.Append($"&pluginVer=");
                sb.Append(pluginVersion);
                sb.Append($"&airflow=");
                sb.Append(ductData.AirFlowLs);
                sb.Append($"&dDiam=");
                sb.Append(ductData.DiameterMm);
                sb.Append($"&dWidth=");
                sb.Append(ductData.WidthMm);
                sb.Append($"&dHeight=");
                sb.Append(ductData.HeightMm);
                // The sound parameter is added only when there is sound text, and it is
                // path-encoded, so a space becomes %20.
                if (!string.IsNullOrEmpty(ductData.SoundsDbInt))
                {
                    sb.Append($"&sound=");
                    sb.Append(System.Web.HttpUtility.UrlPathEncode(ductData.SoundsDbInt));
                }
                
                var viewRallalor = new RallalorView(sb.ToString());

           
                var rallalorOutput = string.Empty;
                // If the dialog is not confirmed, rallalorOutput stays empty and is still passed
                // to the deserializer; any exception here or earlier is swallowed and the caller
                // gets null.
                if (viewRallalor.ShowDialog().GetValueOrDefault())
                {
                    rallalorOutput = viewRallalor.RallalorOutput;
                }

                var silencer = XmlSerializeUtils.DeserializeObject<Silencer>(rallalorOutput);
                return silencer;
            }
            catch (Exception)
            {
                
                return null;
            }
        }

        /// <summary>
        /// Opens the product database and handles each device the same way: find its product
        /// record, read its geometry, find its variant record, then copy those three records into a
        /// stream stored on the device. The roof inlet, when the package has one, goes through the
        /// same steps. A missing product record, geometry or variant record of a device throws, and
        /// the caller reports the error.
        /// </summary>
        private void CopyDevicePackageProductRecordsToQpdStream(AirDevicePackage devicePackage)
        {
            var qpdManager = new QPDManager();
            qpdManager.OpenDb("");
            // Holds the records of one item at a time, keyed by record ID, with the class ID as
            // value; it is cleared after each device, and Add throws if one item repeats a key.
            var recordIDs = new Dictionary<string, uint>();
            List<string> ventilationProductCodes = new List<string>
            {
                "DELTA-CK",
                "DELTA-CU",
                "BRNF"
            };
            foreach (var device in devicePackage.Devices)
            {
                string quantityKeyword = string.Empty;
                // Listed product codes search with no keyword. Otherwise, a dExhaustType device in
                // a package of exactly two devices searches with the exclude application value. So
                // a BRNF device always uses an empty keyword, while an unlisted dExhaustType
                // device next to one other device uses the exclude value.
                if (ventilationProductCodes.Contains(device.ProductCode))
                    quantityKeyword = string.Empty;
                else if (devicePackage.Devices.Count == 2 && device.Class == "dExhaustType")
                    quantityKeyword = CustomerSpecificData.QPDExcludeApplicationValue;

                var productRecordID = qpdManager.FindRecordIDWithProductCode(device.ProductCodes.First().Value,
                    device.Class, false, quantityKeyword);

                if (string.IsNullOrEmpty(productRecordID))
                {
                    // The message shows <empty string> when no keyword was used, so it always
                    // names the keyword of the failed search.
                    var exc = string.IsNullOrEmpty(quantityKeyword) ? "<empty string>" : quantityKeyword;
                    throw new Exception("Product family database record not found. Product code value: " +
                                        device.ProductCodes.First().Value + ", exclude application value: " +
                                        exc + ".");
                }
                //Rallalor API 1549 MAGI_GEOMETRY, otherwise old 1525 ELEMENT_GEOMETRY
                var modelAsString = qpdManager.GetStringAttribute(1549);
                // Attribute 1525 is read only when 1549 gives null or empty; if both are empty the
                // device gets no model and the whole package fails.
                if (string.IsNullOrEmpty(modelAsString))
                    modelAsString = qpdManager.GetStringAttribute(1525); 
                
                if (string.IsNullOrEmpty(modelAsString))
                    throw new Exception("Product database geometry not found");
                // The geometry string is turned into a model stream, and its bytes are kept on the
                // device.
                device.QModel = qpdManager.GetQmodelStream(modelAsString).ToArray();

                var variant = device.Variants.First();
                // The variant lookup passes true and no keyword, unlike the product lookup;
                // attribute 1507 is read right after it, just as the geometry attributes follow
                // the product lookup.
                var variantRecordID = qpdManager.FindRecordIDWithProductCode(variant.ProductCodes.First().Value,
                    device.Class, true, "");
                if (string.IsNullOrEmpty(variantRecordID))
                    throw new Exception("Product variant database record not found.");

                variant.GeometryModelParams = qpdManager.GetStringAttribute(1507);

                recordIDs.Add(productRecordID, QPDManager.MagiQpdClassId(device.Class));
                // The geometry record is listed under a fixed class ID, while the product and
                // variant records use the ID derived from the device class.
                recordIDs.Add(modelAsString, 4476241u);
                recordIDs.Add(variantRecordID, QPDManager.MagiQpdClassId(device.Class));

                // The IDs are written back so that the device and its first variant refer to the
                // records just copied.
                device.ID = productRecordID;
                device.Variants.First().ID = variantRecordID;

                device.QpdMemoryStream = qpdManager.CopyRecordsToStream(recordIDs);
                // Clearing after the copy keeps each device's stream to its own three records.
                recordIDs.Clear();
            }

            if (devicePackage.IncludesRoofInletPart)
            {
                // The inlet always searches with the exclude application value; recordIDs is empty
                // here because the loop cleared it after the last device.
                var productRecordID = qpdManager.FindRecordIDWithProductCode(
                    devicePackage.Inlet.ProductCodes.First().Value,
                    devicePackage.Inlet.Class, false, CustomerSpecificData.QPDExcludeApplicationValue);
                //Rallalor API 1549 MAGI_GEOMETRY, otherwise old 1525 ELEMENT_GEOMETRY
                var modelAsString = qpdManager.GetStringAttribute(1549);
                if (string.IsNullOrEmpty(modelAsString))
                    modelAsString = qpdManager.GetStringAttribute(1525); 
                
                if (string.IsNullOrEmpty(modelAsString))
                    throw new Exception("Product database geometry not found");
                devicePackage.Inlet.QModel = qpdManager.GetQmodelStream(modelAsString).ToArray();

                var variantRecordID =
                    qpdManager.FindRecordIDWithProductCode(devicePackage.Inlet.Variant.ProductCodes.First().Value,
                        devicePackage.Inlet.Class, true, "");
                devicePackage.Inlet.GetSelectedVariant().GeometryModelParams =
                    qpdManager.GetStringAttribute(1507);

                recordIDs.Add(productRecordID, QPDManager.MagiQpdClassId(devicePackage.Inlet.Class));
                recordIDs.Add(modelAsString, 4476241u);
                recordIDs.Add(variantRecordID, QPDManager.MagiQpdClassId(devicePackage.Inlet.Class));

                devicePackage.Inlet.ID = productRecordID;
                devicePackage.Inlet.Variant.ID = variantRecordID;

                devicePackage.Inlet.QpdMemoryStream = qpdManager.CopyRecordsToStream(recordIDs);
            }
            
            qpdManager.CloseDatabase();
        }
    }
}
