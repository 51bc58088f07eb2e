using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;

namespace Brarania.BusinessLayerLogic
{
    /// <summary>
    /// Collects the Brarania objects of the drawing into a package and keeps packages in
    /// *.brarania files: one product a line, each line as BraraniaSelializer writes it. The product
    /// code is not stored; it is generated again from the hood when a file is read.
    /// </summary>
    public class ProductPackageService
    {
        public readonly QpdService QpdServiceImpl;
        public IErrorHandler m_ErrorHandler;
        private readonly BraraniaSelializer<QPDProduct> serializer = new BraraniaSelializer<QPDProduct>();

        public ProductPackageService(IErrorHandler errHandler)
        {
            m_ErrorHandler = errHandler;
            QpdServiceImpl = new QpdService(m_ErrorHandler, "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");
        }

        /// <summary>
        /// The user selects objects in the drawing; those carrying Brarania data form the package.
        /// Returns null when the import fails.
        /// </summary>
        public ProductPackage ImportObjectsFromCAD(TaskScheduler uiScheduler)
        {
            try
            {
                ProductPackage package = new ProductPackage();
                package.products.AddRange(QpdServiceImpl.ImportQpdProductsFromAutocad(serializer, uiScheduler));
                return package;
            }
            catch (Exception e)
            {
                m_ErrorHandler.AddError(e);
                return null;
            }
        }

        public void SaveToFile(ProductPackage package, string path)
        {
            try
            {
                File.WriteAllLines(path, package.products.Select(product => serializer.Serialize(product)));
            }
            catch (Exception e)
            {
                m_ErrorHandler.AddError(new CustomException("Cannot save " + path + ": " + e.Message));
            }
        }

        /// <summary>
        /// Blank lines are skipped. A file that cannot be read gives an empty package.
        /// </summary>
        public ProductPackage GetPackageFromFile(string path)
        {
            ProductPackage package = new ProductPackage();
            try
            {
                package.products.AddRange(File.ReadAllLines(path).Where(line => line.Trim().Length > 0).Select(line => serializer.DeSerialize(line)).ToList());
                package.GenerateProductKey();
            }
            catch (Exception e)
            {
                m_ErrorHandler.AddError(new CustomException("Cannot read " + path + ": " + e.Message));
            }
            return package;
        }
    }
}
