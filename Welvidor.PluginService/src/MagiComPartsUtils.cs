using MagiDefines;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Welvidor.PluginService
{
    /// <summary>
    /// Builds CreatePart requests for terminals and custom objects and sets custom-object geometry.
    /// </summary>
    public static class MagiComPartsUtils
    {
        /// <summary>
        /// Create air terminal device (grille, diffuser etc.)
        /// </summary>
        /// <param name="QPDClassName">One from Quickproduct defintion stuff</param>
        /// <param name="UserCode">Grille name or number.</param>
        /// <param name="ProductFamilyKey">Device family id </param>
        /// <param name="ProductKey">Device product id. Even if Family Id is null or empty, this should be not empty.
        /// QPD Class must be "reg_volflow_type" if air terminal device! Assertion to another class need to implement separately if needed.
        /// If ProductFamilyKey empty no symbol in 3d model and PartTypeDefine define is 2 symbols in 3d view</param>
        /// <param name="PartTypeDefine">Part type define like EWAPART_SUPPLY EWAPART_RETURN.
        /// If ProductFamilyKey empty no symbol in 3d model and PartTypeDefine define is 2 symbols in 3d view</param>
        /// <param name="SystemID">$Project/<Quick product group >/System[n]/ID is suitable</param>
        /// <param name="Pos">Absolute model space WCS position.</param>
        /// <param name="Dir">Absolute model space WCS direction.</param>
        /// <param name="Nor">Absolute model space WCS normals.</param>
        /// <param name="AirFlow_l_s"></param>
        /// <param name="GrilleAngle_deg"></param>
        /// <param name="CollarLength_mm"></param>
        /// <returns></returns>
        public static string CreateAirTerminalDevice(string QPDClassName, string UserCode, string ProductFamilyKey, string ProductKey,
                                                     string PartTypeDefine, string SystemID, Point3D Pos, Vector3D Dir, Vector3D Nor,
                                                     double AirFlow_l_s, int GrilleAngle_deg, int CollarLength_mm)
        {
            // Returns the handle string reported by BelviLix for the new part. Any nonzero COM
            // result throws InvalidOperationException.
            StringBuilder Builder = new StringBuilder();
            XmlWriter writer = System.Xml.XmlWriter.Create(Builder);
            writer.WriteStartElement("CreatePart");
            writer.WriteStartElement("QPDClass");
            writer.WriteElementString("Name", QPDClassName);
            writer.WriteEndElement(); //&lt;/QPDClass&gt;

            writer.WriteElementString("Usercode", UserCode);
            writer.WriteElementString("Productfamilykey", ProductFamilyKey);
            writer.WriteElementString("Productkey", ProductKey);

            writer.WriteStartElement("Part");
            writer.WriteStartElement("Type");
            writer.WriteElementString("Define", PartTypeDefine);
            writer.WriteEndElement();

            writer.WriteStartElement("System");
            writer.WriteElementString("ID", SystemID);
            writer.WriteEndElement();

            writer.WriteStartElement("Position");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(Pos));
            writer.WriteEndElement();

            writer.WriteStartElement("Direction");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(Dir));
            writer.WriteEndElement();

            writer.WriteStartElement("Normal");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(Nor));
            writer.WriteEndElement();

            writer.WriteStartElement("qv_set"); //quick view
            // Airflow is in l/s and written with invariant culture, so 12.5 goes out as "12.5" and
            // not "12,5".
            writer.WriteElementString("ls", AirFlow_l_s.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
            writer.WriteEndElement(); //qv_set

            // Zero or negative values leave the element out, so BelviLix uses its own angle.
            if( GrilleAngle_deg > 0 )
                writer.WriteElementString("GrilleAngle", GrilleAngle_deg.ToString());

            // Zero or negative values leave the element out, as with the grille angle.
            if( CollarLength_mm > 0 )
                writer.WriteElementString("CollarLength", CollarLength_mm.ToString());

            // Two closes: Part, then the CreatePart root.
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.Flush();
            writer.Close();

            return MagiCom.GetInstance().CreatePart(Builder.ToString());
        }

        /// <summary>
        /// The part type is always EWAPART_CUSTOM here. The caller supplies only the system, the
        /// placement and the layer.
        /// </summary>
        public static string CreateCustomObject(string SystemID, Point3D Pos, Vector3D Dir, Vector3D Nor, string CustomPartType, string ProductCode, string LayerName)
        {
            StringBuilder Builder = new StringBuilder();
            XmlWriter writer = System.Xml.XmlWriter.Create(Builder);
            writer.WriteStartElement("CreatePart");

            writer.WriteStartElement("Part");
            writer.WriteStartElement("Type");
            writer.WriteElementString("Define", "EWAPART_CUSTOM");
            writer.WriteEndElement();

            writer.WriteStartElement("System");
            writer.WriteElementString("ID", SystemID);
            writer.WriteEndElement();

            writer.WriteStartElement("Position");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(Pos));
            writer.WriteEndElement();

            writer.WriteStartElement("Direction");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(Dir));
            writer.WriteEndElement();

            writer.WriteStartElement("Normal");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(Nor));
            writer.WriteEndElement();

            // A null or empty CustomPartType is sent as "Special".
            writer.WriteElementString("CustomPartType", string.IsNullOrEmpty(CustomPartType) ? "Special" : CustomPartType);

            // ifcClassType takes the product code, or "Special" when there is none. Productcode
            // itself is written only when one is given.
            writer.WriteElementString("ifcClassType", string.IsNullOrEmpty(ProductCode) ? "Special" : ProductCode);

            if (!string.IsNullOrEmpty(ProductCode))
                writer.WriteElementString("Productcode", ProductCode);

            // The layer name is written as given, even when it is null or empty.
            writer.WriteStartElement("Geometry");
            writer.WriteStartElement("Layer");
            writer.WriteElementString("Name", LayerName);
            writer.WriteEndElement(); //End Layer
            writer.WriteEndElement(); //End Geometry

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();

            return MagiCom.GetInstance().CreatePart(Builder.ToString());
        }

        /// <summary>
        /// If there is no belvilix qmodel custom object parameter
        /// or you don't give Stream QModelStream attribute /Part/Geometry/Source[0]/Block/Name is used
        /// </summary>
        /// <param name="PartHandle"></param>
        /// <param name="QModelStream"></param>
        public static void SetGeometryForCustomObject(string PartHandle, Stream QModelStream, string QModelParams, string BlockName = null)
        {
            // A non-empty QModel stream takes priority. BlockName is used only when there is no
            // stream or the stream is empty.
            if (QModelStream != null && QModelStream.Length > 0)
            {
                // Binary slot 1 is shared with AddDeviceToBelviLixProject's symbol slot, so the two
                // must not overlap in use.
                const int CustomObjectBinaryVariableNumber = 1;

                // The order matters: fill the slot, point the part at it, then free the slot. The
                // part attribute must be set while the data is still in the slot.
                MagiComAttributeUtils.BinVariableSetData(CustomObjectBinaryVariableNumber, QModelStream);
                MagiComAttributeUtils.SetPartAtt(PartHandle, "/Part/Geometry/Source[0]/QModel/binvar", CustomObjectBinaryVariableNumber);
                MagiComAttributeUtils.BinVariableFree(CustomObjectBinaryVariableNumber);

                // This check runs after the geometry is already attached. A missing QModelParams
                // therefore throws with the binary geometry already set on the part.
                if (string.IsNullOrEmpty(QModelParams))
                    throw new System.ArgumentException("Parameter \"QModelParams\" is null or empty");
                else
                    MagiComAttributeUtils.SetPartAtt(PartHandle, "/Part/Geometry/Source[0]/QModel/Params", QModelParams);

            }
            else if( !string.IsNullOrEmpty(BlockName ) ) //113 version feature
            {
                MagiComAttributeUtils.SetPartAtt(PartHandle, "/Part/Geometry/Source[0]/Block/Name", BlockName );
            }

        }
        

    }
}
