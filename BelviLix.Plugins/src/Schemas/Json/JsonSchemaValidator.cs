using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelviLix.Plugins.Common;
using static BelviLix.Plugins.Models.CustomerData;
using NJsonSchema;

namespace BelviLix.Plugins.Schemas.Json
{
    /// <summary>
    /// Validates JSON against a main schema and every embedded schema it references. The schemas
    /// are written to a temp folder so NJsonSchema can resolve them as files.
    /// </summary>
    public class JsonSchemaValidator
    {
        public JsonSchemaValidator(string mainSchemaName, string mainSchemaData)
        {
            MainSchemaName = mainSchemaName;
            MainSchemaData = mainSchemaData;
        }

        /// <summary>
        /// Name of main schema file.
        /// </summary>
        public string MainSchemaName { get; set; }

        /// <summary>
        /// Main schema content.
        /// </summary>
        public string MainSchemaData { get; set; }

        /// <summary>
        /// Validates JSON product data against this JSON schema instance.
        /// </summary>
        /// <param name="json">JSON as string</param>
        /// <param name="message">Return message</param>
        /// <returns></returns>
        public bool ValidateWithEmbeddedSchemas(string json, ref string message)
        {
            // This folder is deleted on the failure paths only. After a successful validation the
            // files are left in place.
            var tempFolder = CustomerSpecificData.GetApplicationTempFilePath();
            try
            {
                // NJsonSchema supports validation only against external json files. Embedded is not yet available in this library.
                // External file dependencies are resolved by library. We need to resolve dependencies manually like file writing, etc.

                var msg = "Unknown JSON schema definitions.";
                if (string.IsNullOrEmpty(MainSchemaName))
                {
                    throw new Exception(msg + " Missing main schema name.");
                }
                if (string.IsNullOrEmpty(MainSchemaData))
                {
                    throw new Exception(msg + " Missing main schema content.");
                }

                // Write main temporary schema file to temp folder.
                var mainSchemaPath = Path.Combine(tempFolder, MainSchemaName);
                // The main schema is written under its own name, so relative references from other
                // schema files resolve next to it.
                File.WriteAllText(mainSchemaPath, MainSchemaData, Encoding.UTF8);

                // Read dependencies of the main schema.
                var referenceNames = GetReferenceSchemas(MainSchemaData)
                    .Select(refName => refName.Split('#')[0])
                    .Where(refName => refName.Contains(".json"))
                    .Distinct()
                    .ToList();

                // Loop though the main schema dependencies or dependencies of dependencies until
                // all external references of all NON-resolved references has been fetched.
                // All resolved external references will be skipped.
                var schemasCount = referenceNames.Count;
                // The bound grows while the loop runs, because newly found references are added at
                // the end. This walks references of references until no new file names appear.
                for (var i = 0; i < schemasCount; i++)
                {
                    // If referenced schema is not in the list, it will be read and the reference
                    // names list will be updated. Thus, looping will be re-trigged.
                    var refSchema = EmbeddedResources.Read(System.Reflection.Assembly.GetExecutingAssembly(), GetType().Namespace, referenceNames[i]);
                    // Every listed reference must exist as an embedded resource. One unknown name
                    // fails the whole validation.
                    if (string.IsNullOrEmpty(refSchema)) throw new Exception($"Unknown JSON schema: {referenceNames[i]}");

                    var schemaReferences = GetReferenceSchemas(refSchema).Select(refName => refName.Split('#')[0]).ToList();
                    if (schemaReferences == null || !schemaReferences.Any())
                    {
                        continue;
                    }
                    // Only file references (containing ".json") that are not yet listed are added.
                    // This stops cycles and skips in-document references.
                    foreach (var refName in schemaReferences.Where(refName =>
                                                                       !referenceNames.Contains(refName) && refName.Contains(".json"))) // Skip already resolved references.
                    {
                        referenceNames.Add(refName);
                        schemasCount++;
                    }
                }

                // Read all required dependent schemas as KeyValuePairs
                var resolvedSchemas = EmbeddedResources.Read(System.Reflection.Assembly.GetExecutingAssembly(), GetType().Namespace, referenceNames);

                // Write temporary file for each schema name containing the actual schema.
                // Note, for each reference that is not known during reading, writes empty.
                foreach (var schema in resolvedSchemas)
                {
                    File.WriteAllText(Path.Combine(tempFolder, schema.Key), schema.Value, Encoding.UTF8);
                }

                // The actual validation call to NJsonSchema library
                var jsonSchema = JsonSchema.FromFileAsync(mainSchemaPath, default(System.Threading.CancellationToken));
                // Blocks on the async load. The referenced files must already be written, because
                // loading resolves them from disk.
                var result = jsonSchema.Result;

                var errors = result.Validate(json);
                if (errors.Any())
                {
                    // Include validation errors to message.
                    foreach (var error in errors)
                    {
                        // Appends to the incoming message rather than replacing it, so any text
                        // the caller passed in is kept in front of the errors.
                        message += error + Environment.NewLine;
                    }
                    DeleteTempFolder(tempFolder);
                    return false;
                }

                message = "JSON validated successfully.";

            }
            catch (Exception ex)
            {
                message = ex.Message;
                DeleteTempFolder(tempFolder);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method to fetch all external schemas from the given schema.
        /// </summary>
        /// <param name="schema">Schema as string</param>
        /// <returns>All external schema references from the schema</returns>
        private List<string> GetReferenceSchemas(string schema)
        {
            var result = new List<string>();
            if (!schema.Contains("\"$ref\"")) return result;
            var searchFrom = 0;
            var found = 0;
            while (found != -1)
            {
                found = schema.IndexOf("\"$ref\"", searchFrom, StringComparison.InvariantCulture); // Search for start of reference
                if (found == -1)
                {
                    continue;
                }
                // The value starts just after the first quote that follows the key.
                var startPos = schema.IndexOf("\"", found + "\"$ref\"".Length, StringComparison.InvariantCulture) + 1; // Search for value start
                var endPos = schema.IndexOf("\"", startPos + 1, StringComparison.InvariantCulture); // Search for value end
                result.Add(schema.Substring(startPos, endPos - startPos));
                // Scanning continues from the closing quote, so each reference is read once.
                searchFrom = endPos;
            }
            return result;
        }

        /// <summary>
        /// Best effort. Failures are swallowed so that cleanup never hides the validation result.
        /// </summary>
        private void DeleteTempFolder(string tempFolder)
        {
            try
            {
                if (string.IsNullOrEmpty(tempFolder))
                {
                    // Something wrong with the folder, let's not hang around.
                    return;
                }

                var dir = new DirectoryInfo(tempFolder);
                dir.Delete(true);
            }
            catch
            {
                // Try silently.
            }
        }
    }
}
