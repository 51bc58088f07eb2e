/*
 * Concrete device that installs itself through MagiCom and the CAD command line and labels its
 * part type from customer data. Install first registers the device in the project through the
 * temporary database file. It then runs the _MAGISILX command with FamilyKey and UserCode and
 * reports completion in the editor.
 */
using BelviLix.Plugins.MagiCOM;
using static BelviLix.Plugins.Models.CustomerData;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static BelviLix.Plugins.Utils;
using BelviLix.Plugins.CAD.ACAD;
using System.Xml.Serialization;
using Bricscad.ApplicationServices;

namespace BelviLix.Plugins.CAD.Device
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixDevice : BaseBelviLixDevice
    {
        public override bool Install()
        {
            var magiCom = MagiComUtils.GetMagiComUtilsInstance();

            magiCom.AddDeviceToBelviLixProject(CustomerData.GetApplicationTempFilePath(DatabaseFileName), 
                ClassName, UserCode, FamilyKey, ID, out var result);

            var ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            // The command goes to the active document's editor, so a document must be open when
            // Install runs.
            ed.Command("_MAGISILX", FamilyKey, UserCode);

            ed.WriteMessage("\n" + Name + " device installation has finished.");

            return true;
        }

        public override string GetPlatform()
        {
            return "AutoCAD";
        }

        public override string GetPlatformVersion()
        {
            // Joins the host version as Major.Minor; for example, major 23 and minor 1 give
            // "23.1".
            return string.Format("{0}.{1}", Bricscad.ApplicationServices.Application.Version.Major, Bricscad.ApplicationServices.Application.Version.Minor);
        }

        public BelviLixDevice()
        {
            InitializeProperties();
        }
        
        public new static List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = BaseBelviLixDevice.GetKnownTypes();
            knownTypes.Add(typeof(BelviLixDevice));
            return knownTypes;
        }

        /// <summary>
        /// The base constructor and base deserialization hook first run the base class's private
        /// InitializeProperties, which empties MagiPartType. This method then overwrites it; for
        /// example, manufacturer "X" gives "X device".
        /// </summary>
        public void InitializeProperties()
        {
            if (CustomerData != null)
            {
                MagiPartType = string.Format("{0} device", CustomerData.ManufacturerName);
            }
            else
            {
                MagiPartType = "BelviLix Device";
            }
        }

        [OnDeserializing()]
        void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }
    }
}
