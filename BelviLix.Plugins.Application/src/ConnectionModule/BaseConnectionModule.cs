using System;
using System.Net;
using System.Windows;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Schemas.Json;
using BelviLix.Plugins.Schemas.Xml;

namespace BelviLix.Plugins.Application.ConnectionModule
{
    /// <summary>
    /// A module for handling various common functions like validations, initializations
    /// etc.. .
    /// </summary>
    public abstract class BaseConnectionModule
    {
        private const string AutoCad = "MCACA";
        private const string Revit = "REVIT";
        private const string McRevit = "MCREVIT";

        /// <summary>
        /// Setups Transport Layer Security settings like Tls version to be used for the
        /// Dymensioining program connection http(s) class
        /// </summary>
        public virtual void InitializeTLS()
        {
            // The OR keeps whatever protocols are already enabled and only adds TLS 1.1 and 1.2;
            // this is process-wide and affects every later HTTP call.
            ServicePointManager.SecurityProtocol |=
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Returns the platform code sent to the selection tool; an empty string means none of the
        /// three platform flags is set.
        /// </summary>
        public virtual string GetPlatformId()
        {
            var platformSettings = PlatformSettings.Get();
            // The checks run in this order, so if several flags were set AutoCad would win over
            // either Revit variant.
            if (platformSettings.IsAutoCad)
                return AutoCad;

            if (platformSettings.IsRevitWithoutMc)
                return Revit;

            if (platformSettings.IsRevitWithMc)
                return McRevit;

            return string.Empty;
        }

        public virtual string GetPlatformIdBelviLixForRevit()
        {
            return McRevit;
        }

        public virtual void ShowModelDownloadErrorDialog(
            string modelId,
            string httpStatusCode)
        {
            var httpStatusCodeMessage = string.Empty;
            if (!string.IsNullOrEmpty(httpStatusCode))
                httpStatusCodeMessage =
                    Environment.NewLine + "HTTP status code: " + httpStatusCode;

            var textMessage =
                "Error: The product geometry model with name '" +
                modelId +
                "' could not be found." +
                httpStatusCodeMessage;
            MessageBox.Show(textMessage, CustomerData.CustomerSpecificData.ApplicationNameAndVersion,
                MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Diagram data is usable only if both flow and pressure ranges are positive and not
        /// collapsed, e.g. FlowMin 10 and FlowMax 10.0000005 fail because the max must exceed min
        /// by more than 1e-06.
        /// </summary>
        public virtual bool VerifyDiagramData(AirDeviceDimData diagramData)
        {
            return ((diagramData.FlowMin > 1e-07f) &&
                (diagramData.FlowMax > 1e-07f) &&
                (diagramData.FlowMax > (diagramData.FlowMin + 1e-06f)) &&
                (diagramData.DpMin > 1e-07f) &&
                (diagramData.DpMax > 1e-07f) &&
                (diagramData.DpMax > (diagramData.DpMin + 1e-06f)) &&
                (diagramData.D1 > 0));
        }

        /// <summary>
        /// Uses embedded schemas and start to validate target xml in a string format.
        /// </summary>
        /// <param name="productXml"></param>
        /// <param name="message"></param>
        /// <returns>Returns true with empty message, if success, otherwise false and
        /// validation error message as message variable.</returns>
        public virtual bool ValidateXml(string productXml, out string message)
        {
            // The out parameter is cleared first so a caller never sees a stale message when
            // validation passes.
            message = string.Empty;
            var xmlValidator = new ProductXmlSchemaValidator();
            return xmlValidator.ValidateWithEmbeddedSchemas(productXml, ref message);
        }

        /// <summary>
        /// Uses embedded schemas and start to validate target xml in a string format.
        /// </summary>
        /// <param name="productXml"></param>
        /// <param name="message"></param>
        /// <returns>Returns true with empty message, if success, otherwise false and
        /// validation error message as message variable.</returns>
        public virtual bool ValidateXml(
            string productXml,
            System.Collections.Generic.List<string> schemas,
            out string message)
        {
            // Same as the single-argument overload, but validation is limited to the listed
            // embedded schemas.
            message = string.Empty;
            var xmlValidator = new ProductXmlSchemaValidator();
            return xmlValidator.ValidateWithEmbeddedSchemas(productXml, schemas, ref message);
        }

        /// <summary>
        /// Uses external schemas and start to validate target json in a string format.
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="schemaData"></param>
        /// <param name="json"></param>
        /// <param name="message"></param>
        /// <returns>Returns true with empty message, if success, otherwise false and
        /// validation error message as message variable.</returns>
        public virtual bool ValidateJson(
            string schemaName,
            string schemaData,
            string json,
            out string message)
        {
            // Unlike the XML overloads, the schema text comes from the caller rather than from
            // embedded resources.
            message = string.Empty;
            var validator = new JsonSchemaValidator(schemaName, schemaData);
            return validator.ValidateWithEmbeddedSchemas(json, ref message);
        }
    }
}
