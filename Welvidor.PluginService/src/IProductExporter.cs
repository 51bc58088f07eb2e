/*
 * Exports a product family to a named file, reads that export back as bytes, and deletes it by the
 * same path and name.
 */
namespace Welvidor.PluginService
{
	public interface IProductExporter
	{
		bool ExportProductFamily(Welvidor.GlobalEntities.ProductFamily ExportedItem, string ExportFilePath, string FileName);
		byte[] GetExportData(string ExportFilePath, string FileName);
		void DeleteExport(string ExportFilePath, string FileName);

	}
}
