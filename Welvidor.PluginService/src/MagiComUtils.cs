/*
 * Builds the XML requests that move or erase a set of parts and sends them through the shared
 * MagiCom instance, which throws InvalidOperationException on any nonzero COM result.
 * GetPackagePartList supplies an AutocadHandles set that can be passed straight to MovePart or
 * ErasePart.
 */
using System.Text;
using System.Xml;
using System.Windows.Media.Media3D;

namespace Welvidor.PluginService
{
    public static class MagiComUtils
    {
        /// <summary>
        /// The from and to placements are each written as WCS Position, Direction and Normal, and
        /// each value is turned into an invariant-culture "X Y Z" string by POrVTostring, so
        /// Point3D(1.5, 2, 3) becomes "1.5 2 3" whatever the machine's locale.
        /// </summary>
        public static void MovePart(AutocadHandles partHandles, Point3D FromPos, Vector3D FromDir, Vector3D FromNor, Point3D ToPos, Vector3D ToDir, Vector3D ToNor)
        {
            StringBuilder Builder = new StringBuilder();
            XmlWriter writer = System.Xml.XmlWriter.Create(Builder);
            writer.WriteStartElement("MovePart");
            writer.WriteElementString("PartList", partHandles.GetAcadHandlesString());

            writer.WriteStartElement("FromPosition");
            writer.WriteStartElement("Position");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring( FromPos ) );
            writer.WriteEndElement();

            writer.WriteStartElement("Direction");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(FromDir));
            writer.WriteEndElement();

            writer.WriteStartElement("Normal");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(FromNor));
            writer.WriteEndElement();

            // This closes FromPosition; each WriteEndElement must pair with the last open element,
            // or the ToPosition block would nest inside FromPosition.
            writer.WriteEndElement();

            writer.WriteStartElement("ToPosition");
            writer.WriteStartElement("Position");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(ToPos));
            writer.WriteEndElement();

            writer.WriteStartElement("Direction");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring(ToDir));
            writer.WriteEndElement();

            writer.WriteStartElement("Normal");
            writer.WriteElementString("WCS", MagiComCommonUtils.POrVTostring( ToNor ));
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement();
            // Flush and Close must run before Builder.ToString(), because the writer buffers its
            // output and the request string could otherwise be incomplete.
            writer.Flush();
            writer.Close();

            MagiCom.GetInstance().MovePart(Builder.ToString());
        }

        public static void ErasePart(AutocadHandles partHandles)
        {
            StringBuilder Builder = new StringBuilder();
            XmlWriter writer = System.Xml.XmlWriter.Create(Builder);
            // The root element is spelled Erasepart; XML names are case-sensitive, so changing its
            // case changes the request.
            writer.WriteStartElement("Erasepart");
            writer.WriteElementString("PartList", partHandles.GetAcadHandlesString());
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();

            MagiCom.GetInstance().ErasePart(Builder.ToString());
        }

        /// <summary>
        /// Gets autocad handles of package
        /// </summary>
        /// <param name="mainPartHandle">main package child part handle</param>
        /// <returns></returns>
        public static AutocadHandles GetPackagePartList(string mainPartHandle)
        {
            // The handle string is taken from the main part's /Part/Package/PartList attribute.
            return new AutocadHandles(MagiComAttributeUtils.GetPartAttribute<string>(mainPartHandle, "/Part/Package/PartList", ""));
        }

    }

}
