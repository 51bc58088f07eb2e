using System.IO;
using MagiQpdSrv;
using Welvidor.GlobalEntities;

namespace Welvidor.PluginService
{
    /// <summary>
    /// Offline Qpd implementation of ProductExporter.
    /// </summary>
    public class QdpServerProductExporter : IProductExporter
    {
        /// <summary>
        /// Shared by all instances, so only one family stream file is written at a time across
        /// exporters.
        /// </summary>
        private static object thisLock = new object();
        private readonly string fileType = ".qpd";

        /// <summary>
        /// Initiates a new instance of the QdpServerProductExporter
        /// </summary>
        /// <param name="DatabaseDirectoryPath"></param>
        public QdpServerProductExporter(string DatabaseDirectoryPath)
        {
            // The initialization result is ignored; a failed init surfaces only when an export is
            // attempted.
            QdpServerInitializer.Initialize(DatabaseDirectoryPath);
        }

        /// <summary>
        /// Exports the specified product family with all its attachments, such as technical data, manual, 
        /// assembly instruction, video, media data, bitmap, etc.
        /// External references to other data, such as house classification code, for example, might not be able 
        /// to export, because they might be stored outside the product family.
        /// </summary>
        /// <param name="ExportedItem">The product family to export.</param>
        /// <param name="ExportFilePath">The directory that the exported file should reside in.</param>
        /// <param name="FileName">The filename without file extensions.</param>
        /// <returns></returns>
        public bool ExportProductFamily(ProductFamily ExportedItem, string ExportFilePath, string FileName)
        {
            lock (thisLock)
            {
                CProductSearch ProductSearch = QdpServerProductSearch.Create();

                CProductSearchItem test = new CProductSearchItem { id = ExportedItem.ID };
                // The path is plain concatenation, so ExportFilePath must end with a directory
                // separator, e.g. "C:\exp\" + "fan" + ".qpd".
                return ProductSearch.createFamilyStreamFile(ref test, ExportFilePath + FileName + fileType);
            }
        }

        /// <summary>
        /// Returns the binary files contents
        /// </summary>
        /// <param name="ExportFilePath"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public byte[] GetExportData(string ExportFilePath, string FileName)
        {
            // Expects the file written by ExportProductFamily with the same path and name; throws
            // if it does not exist.
            return File.ReadAllBytes(ExportFilePath + FileName + fileType);
        }


        /// <summary>
        /// Removes a created export file
        /// </summary>
        /// <param name="ExportFilePath"></param>
        /// <param name="FileName"></param>
        public void DeleteExport(string ExportFilePath, string FileName)
        {
            File.Delete(ExportFilePath + FileName + fileType);
        }
    }
}
