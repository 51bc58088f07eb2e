/*
 * Base connection module for the shunt commands. Subclasses supply the insert, update and
 * recalculate operations that return calculated shunts, while the legacy byte-array operations
 * default to an empty reply. GenerateInputXml turns a primary and a secondary circuit into a flat
 * input_params XML text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Shunt;

namespace BelviLix.Plugins.Application.Shunt
{
    public abstract class ShuntConnectionModule : BaseConnectionModule
    {
        public abstract BelviLix.Plugins.Models.Shunt.Shunt StartInsertOperation(PrimaryCircuit primCircuit, SecondaryCircuit secCircuit);
        public abstract BelviLix.Plugins.Models.Shunt.Shunt StartUpdateOperation(BelviLix.Plugins.Models.Shunt.Shunt shunt);
        public abstract List<BelviLix.Plugins.Models.Shunt.Shunt> StartRecalculateOperation(BelviLix.Plugins.Models.Shunt.Shunts shunts, ref int resCode, ref string resMsg);

        /// <summary>
        /// Returns an empty string unless a subclass overrides it.
        /// </summary>
        public virtual string StartInsertOperationLegacy(byte[] insertPostData)
        {
            return string.Empty;
        }

        public virtual string StartUpdateOperationLegacy(byte[] updatePostData)
        {
            return string.Empty;
        }

        #region Helper Methods
        /// <summary>
        /// Generates input XML
        /// </summary>
        public virtual string GenerateInputXml(PrimaryCircuit primCircuit, SecondaryCircuit secCircuit, bool omitDeclaration = false, ConformanceLevel conformanceLevel = ConformanceLevel.Document, Encoding encoding = null)
        {
            // Writes the plugin version, both circuits' temperatures and flows, and the secondary
            // pressure drop. Numbers use the invariant culture, so 0.25 is written as "0.25" even
            // under a locale with a decimal comma. The encoding falls back to UTF-8 when none is
            // given.
            var result = new StringBuilder();
            var settings = new XmlWriterSettings
            {
                Encoding = encoding ?? Encoding.UTF8,
                OmitXmlDeclaration = omitDeclaration,
                ConformanceLevel = conformanceLevel
            };
            var writer = XmlWriter.Create(result, settings);

            writer.WriteStartElement("input_params");
            writer.WriteElementString("plugin_ver", CustomerData.CustomerSpecificData.PluginAppVersion.ToStringType(string.Empty, 2));
            writer.WriteElementString("prim_temp_sup_c", primCircuit.TempSupply);
            writer.WriteElementString("prim_temp_ret_c", primCircuit.TempReturn);
            writer.WriteElementString("prim_flow_ls", primCircuit.Flow_ls.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("sec_temp_sup_c", secCircuit.TempSupply);
            writer.WriteElementString("sec_temp_ret_c", secCircuit.TempReturn);
            writer.WriteElementString("sec_flow_ls", secCircuit.Flow_ls.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("sec_dp_pa", secCircuit.PressureDrop_pa.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Flush and Close push buffered output into the StringBuilder before it is read.
            writer.Flush();
            writer.Close();

            return result.ToString();
        }
        #endregion
    }
}
