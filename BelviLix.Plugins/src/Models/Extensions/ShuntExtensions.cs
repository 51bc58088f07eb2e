/*
 * Loads a shunt's geometry model as a memory stream from the first available source: the QModel
 * bytes, then the Base64 string, then a file on disk. The file is first sought as ID.qmd anywhere
 * below the assembly folder. Failing that, it is sought as any file starting with the ID in the
 * application temp folder. Missing data, or several matches in the temp folder, raise an
 * exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BelviLix.Plugins.Models.Extensions
{
    public static class ShuntExtensions
    {
        public static MemoryStream GetModelStream(this Shunt.Shunt shunt)
        {
            if (shunt.QModel != null)
                return new MemoryStream(shunt.QModel);

            if (!string.IsNullOrEmpty(shunt.GeometryModelBase64Encoded))
            {
                return new MemoryStream(Convert.FromBase64String(shunt.GeometryModelBase64Encoded));
            }

            bool fileOnly = true;
            string qmdFilePath = string.Empty;
            var qmdDir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            FileInfo[] qmdQueue = qmdDir.GetFiles("*.qmd", SearchOption.AllDirectories);
            // The temp folder is used only when no .qmd file for the model ID exists below the
            // assembly folder.
            if (!qmdQueue.Any(f => f.Name.Equals(shunt.GeometryModelID + ".qmd", StringComparison.CurrentCultureIgnoreCase))
                && !string.IsNullOrEmpty(CustomerData.CustomerSpecificData.AppTempPath))
            {
                fileOnly = false;
                qmdDir = new DirectoryInfo(CustomerData.CustomerSpecificData.AppTempPath);
                qmdQueue = qmdDir.GetFiles(shunt.GeometryModelID + "*");
                if (qmdQueue.Length > 1)
                    throw new Exception("Ambiguous geometry model information.");
            }

            // When fileOnly is set, only a case-insensitive ID.qmd name is accepted. In the
            // temp-folder case, the single file found is taken as it is.
            foreach (FileInfo q in qmdQueue)
            {
                if (fileOnly)
                {
                    if (!q.Name.Equals(shunt.GeometryModelID + ".qmd",
                        StringComparison.CurrentCultureIgnoreCase)) continue;

                    if (!q.Name.ToUpper().Contains(shunt.GeometryModelID.ToUpper()))
                        continue;
                }

                qmdFilePath = q.FullName;
                break;
            }

            if (string.IsNullOrEmpty(qmdFilePath))
                throw new Exception("No geometry model data.");

            byte[] model;

            // Reads the whole file into memory, so the returned stream does not hold the file
            // open.
            using (var fileStream = new FileStream(qmdFilePath, FileMode.Open, FileAccess.Read))
            {
                model = new byte[fileStream.Length];
                fileStream.Read(model, 0, (int)fileStream.Length);
            }

            return new MemoryStream(model);
        }
    }
}
