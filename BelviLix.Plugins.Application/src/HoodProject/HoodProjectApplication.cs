/*
 * Abstract plugin application for hood projects with two commands. Insert asks the connection
 * module for a project and passes it to the service. Import lets the user pick an archive,
 * extracts it into a new temporary folder and deserializes the XML it contains. It then rejects
 * products from other manufacturers, validates the XML against two embedded schemas, hands the
 * project to the connection module and records one insert statistic per returned item. Subclasses
 * provide HoodConnModule and the static HoodProjectService, which every instance of every subclass
 * shares.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.HoodProject;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Statistics;
using BelviLix.Plugins.Schemas.Xml;


namespace BelviLix.Plugins.Application.HoodProject
{
    public abstract class HoodProjectApplication : BasePluginApplication
    {
        /// <summary>
        /// Static, so one service is shared by all hood-project applications; CommandInsert uses ?.
        /// and does nothing with a null service.
        /// </summary>
        protected static HoodProjectService HoodProjectService;
        /// <summary>
        /// CommandInsert skips its work when this is null, but CommandImport calls it directly and
        /// needs it set.
        /// </summary>
        protected HoodProjectConnectionModule HoodConnModule;

        protected HoodProjectApplication(string pluginName) : base(pluginName)
        {
        }

        public virtual void CommandInsert(Version pluginVersion, InsertMode insertMode, 
            ViewModels.InsertProductsViewConfig viewConfig = null, int operation = 0)
        {
            // A null module or a null project means nothing is inserted.
            var project = HoodConnModule?.StartInsertOperation(pluginVersion, CustomerData.ApplicationName, operation);
            if (project != null)
            {
                var pluginResultData = HoodProjectService?.InsertHoodProject(project, insertMode, viewConfig);
            }
        }

        public virtual void CommandImport(Version pluginVersion)
        {
            var dialog = new OpenFileDialog
            {
                Filter = @"Hood export file *.mchoodproject )|*.mchoodproject|All files (*.*)|*.*"
            };

            if (dialog.ShowDialog() == true)
            {
                var filepath = DownloadProject(dialog.FileName);
                // DownloadProject returns "" when the file is missing, is not a zip archive or has no
                // .xml entry; that case, and any non-.xml path, shows the file-type message.
                if (filepath != "" && Path.GetExtension(filepath) == ".xml")
                {
                    string reason= string.Empty;
                    var valid = new ProductXmlSchemaValidator();
                    var schemasList = new System.Collections.Generic.List<string> { @"HoodProjectSchema.xsd", @"CommonSchema.xsd" };
                    using (var reader = new StreamReader(filepath))
                    {
                        var pluginName = CustomerSpecificData.GetApplicationNameVersion();
                        try
                        {
                            var xmlContent = reader.ReadToEnd();
                            var hoodProject = XmlSerializeUtils.DeserializeObject<BelviLix.Plugins.Models.HoodProject.HoodProject>(xmlContent);
                            // Stores on the project the folder that holds the extracted archive
                            // contents.
                            hoodProject.HoodProjectTempPath = Path.GetDirectoryName(filepath);
                            // Every product's Manufacturer must contain the configured
                            // manufacturer name, ignoring case; an empty product list passes
                            // because All returns true for it.
                            var validFormat = hoodProject.HoodProducts.All(p => p.Manufacturer.ToLower().Contains(CustomerData.ManufacturerName.ToLower()));
                            if (!validFormat)
                            {
                                    var message = $"Invalid file. Please select file for {CustomerData.ApplicationName}.";
                                    MessageBox.Show(message, pluginName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            else
                            {
                                // Runs on the raw XML text, and only after the manufacturer check;
                                // on failure, reason holds the validator's explanation, which the
                                // else branch shows.
                                var xmlValid = valid.ValidateWithEmbeddedSchemas(xmlContent, schemasList, ref reason);
                                if (xmlValid)
                                {
                                    var result = HoodConnModule.StartImportOperation(hoodProject, HoodProjectService);
                                    if (result.Count > 0)
                                    {
                                        // Each returned HoodData yields one Insert statistic built
                                        // from its name and its statistics classes.
                                        foreach (var resultItem in result)
                                        {
                                            AddStatistics(this, BelviLix.Plugins.Statistics.Action.Insert, resultItem.Name, string.Empty,
                                                        resultItem.StatisticsProductClass(),
                                                        resultItem.StatisticsCustomClass());
                                        }
                                    }
                                }
                                else
                                {
                                    MessageBox.Show($"Validated: {xmlValid}\n\n{reason}", pluginName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any exception from reading, deserializing, validating or importing
                            // ends up here; its message is shown and the import stops.
                            MessageBox.Show("The imported mchoodproject file could not be read: " + exception.Message, pluginName, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    var message = @"Only .mchoodproject files can be imported.";
                    var caption = @"Invalid file type";
                    MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Extracts the archive into a new GUID-named folder under the application temp path and
        /// returns the path of an extracted .xml entry. It returns "" when the file does not exist,
        /// is not a valid zip archive or has no .xml entry; other exceptions propagate to the
        /// caller.
        /// </summary>
        private string DownloadProject(string filename)
        {
            var newFilepath = CustomerSpecificData.GetApplicationTempFilePath(); 
            if(File.Exists(filename))
            {
                string xmlFile= string.Empty;
                // A fresh GUID per call keeps separate imports from overwriting each other's
                // files.
                string dir = $@"{newFilepath}\{Guid.NewGuid().ToString()}";
                if(!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                var dirFullPath = Path.GetFullPath(dir);
                // The trailing separator makes the prefix test exact; without it, a folder ending
                // in "abc" would also accept paths in a sibling folder "abcd".
                if (!dirFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    dirFullPath += Path.DirectorySeparatorChar;
                }
                try
                {
                    using (var archive = ZipFile.Open(filename, ZipArchiveMode.Read))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            // For example, "data/p.xml" resolves to dir\data\p.xml and passes,
                            // while "../p.xml" resolves outside dir and is skipped.
                            var entryPath = Path.GetFullPath(Path.Combine(dir, entry.FullName));
                            if (!entryPath.StartsWith(dirFullPath, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // Directory entries are skipped; entries inside subfolders have their
                            // folders created before extraction.
                            if (string.IsNullOrEmpty(entry.Name))
                            {
                                continue;
                            }
                            Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                            // An existing file at the same path is overwritten.
                            entry.ExtractToFile(entryPath,true);
                            if (entry.FullName.EndsWith(@".xml",StringComparison.OrdinalIgnoreCase))
                            {
                                // When several .xml entries exist, the last one extracted is
                                // returned.
                                xmlFile = entryPath;
                            }
                        }
                    }
                }
                catch (InvalidDataException)
                {
                    // Open fails with InvalidDataException when the file is not a zip archive.
                    return "";
                }
                if (!string.IsNullOrEmpty(xmlFile))
                {
                    if(File.Exists(xmlFile))
                    {
                        return xmlFile;
                    }
                }
                return "";
            }
            return "";
        }
    }
}
