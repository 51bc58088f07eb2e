/*
 * Base for device plugins. It imports a device project from a zipped .mde file chosen by the user,
 * and it records statistics when a product installs successfully. Subclasses handle inserting
 * devices. Import extracts the archive into the application temp folder, loads the project from
 * the extracted XML file, and throws if the result has no devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Statistics;
using Microsoft.Win32;

namespace BelviLix.Plugins.Application.Device
{
	public abstract class DevicePluginApplication : BasePluginApplication
	{
		public DevicePluginApplication(string pluginName) : base(pluginName)
		{
		}


		public virtual DeviceProject CommandImportDevice(CustomerData customerData, List<Type> knownTypes)
		{
			var project = default(DeviceProject);
			var dlg = new OpenFileDialog() { Filter = "BelviLix Device File (*.mde)|*.mde" };

			if (dlg.ShowDialog() is false)
			{
				return null;
			}

			string zipDirectory = customerData.GetApplicationTempFilePath("");
			string xmlFilePath = string.Empty;

			foreach (string file in dlg.FileNames)
			{
				if (File.Exists(file))
				{
					using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Read))
					{
						foreach (var f in zip.Entries)
						{
							// Throws IOException before anything is written when an entry would
							// land outside the temp folder.
							string entryPath = GetEntryPath(zipDirectory, f.FullName);
							// Directory entries are skipped; subfolders are created before extraction.
							if (string.IsNullOrEmpty(f.Name))
								continue;
							// When several entries end in .xml, the last one extracted becomes the
							// project file.
							if (f.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
							{
								xmlFilePath = entryPath;
							}
							Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
							f.ExtractToFile(entryPath, overwrite: true);
						}
					}
				}
			}

			// Load project from temporarily inflated file
			project = DeviceProject.ConvertXmlToProject(xmlFilePath, null, knownTypes, customerData);
			if (project == null || project.Devices == null || project.Devices.Count == 0)
			{
				throw new Exception("Selected file didn't contain any device.");
			}

			return project;
		}

		public bool InstallProduct(PluginDevice product)
		{
			bool installSuccessful = product.Install();
			if (installSuccessful)
			{
				AddStatistics(this, BelviLix.Plugins.Statistics.Action.DeviceInserted, product.ProductCode, product.ProductCode, product.StatisticsProductClass(), product.StatisticsCustomClass());
			}

			return installSuccessful;
		}

		public abstract DeviceProject CommandInsertDevice(ref bool validateSystems, CustomerData customerData);

		private static string GetEntryPath(string directory, string entryName)
		{
			// The absolute base path gets a trailing separator, so a sibling such as "C:\Temp2"
			// cannot pass the prefix test for "C:\Temp". For example, the entry "..\x.xml"
			// resolves to "C:\x.xml" and is rejected.
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				basePath += Path.DirectorySeparatorChar;
			}

			string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("Entry '" + entryName + "' is outside of the extraction folder.");
			}

			return fullPath;
		}

	}
}
