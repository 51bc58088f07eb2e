using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welvidor.GlobalEntities;

namespace Welvidor.PluginService
{
    public class QpdProductManager
    {
        private QdbServerProductRepository repo;
        private static List<ProductItem> cacheProducts = null;
        private static object lockker = new object();
        private string Manufacturer;

        public QpdProductManager(string pManufacturer)
        {
            repo = new QdbServerProductRepository(InstallationInfo.GetInstance().GetDatabaseFilePath() + @"\");
            var manuItems = repo.Manufacturers.ToList();
            Manufacturer = pManufacturer;
            SetCurrenManufacturer(repo, manuItems);

            lock (lockker)
            {
                if (cacheProducts == null)
                    cacheProducts = repo.Products.ToList();
            }
        }

        private void SetCurrenManufacturer(QdbServerProductRepository repo, List<ProductManufacturer> manus)
        {
            repo.CurrentManufacturer = manus.Find(e => e.Name == Manufacturer);
        }

        public List<ProductItem> GetProductFamilies(Predicate<ProductItem> categoryPredicate,
            Predicate<ProductItem> familyPredicate)
        {

            var ProductTree = cacheProducts == null ? repo.Products : cacheProducts;

            var categoryItems = ProductTree
                .GetDescendants(item => item.SubProductItems)
                .Where(item => item is ProductCategory)
                .ToList();
            
            var familyItems = categoryItems
                .Where(item=>categoryPredicate == null || categoryPredicate(item))
                .GetDescendants(item => item.SubProductItems)
                .Where(item => item is ProductFamily)
                .Where(item => familyPredicate == null || familyPredicate(item))
                .ToList();

            return familyItems;
        }

        public List<ProductSize> GetProductSizes(ProductFamily family)
        {
            return repo.GetSizeNodes(family).ToList();
        }

        public List<ProductSize> GetProductSizes(string QpdServerIDofProductFamily)
        {
            var family = new ProductFamily()
            {
                ID = QpdServerIDofProductFamily
            };

            return repo.GetSizeNodes(family).ToList();
        }

        public string GetPictureAsFile(string Id, string ApplicationTempFolder, string  qpdParams, bool showDimLines)
        {
            return repo.GeneratePicOrCadDrawing<string>(Id, ApplicationTempFolder, qpdParams, true, showDimLines);
        }

        public MemoryStream GetPictureAsMemoryStream(string Id, string ApplicationTempFolder, string qpdParams, bool showDimLines)
        {
            return repo.GeneratePicOrCadDrawing<MemoryStream>(Id, ApplicationTempFolder, qpdParams, true, showDimLines);
        }

#if !MC2017
        public async Task<string> GetPictureAsFileAsync(string Id, string ApplicationTempFolder, string qpdParams, bool showDimLines)
        {
            return await repo.GeneratePicOrCadDrawingAsync<string>(Id, ApplicationTempFolder, qpdParams, true, showDimLines);
        }

        public async Task<MemoryStream> GetPictureAsMemoryStreamAsync(string Id, string ApplicationTempFolder, string qpdParams, bool showDimLines)
        {
            return await repo.GeneratePicOrCadDrawingAsync<MemoryStream>(Id, ApplicationTempFolder, qpdParams, true, showDimLines);
        }
#endif

        public string GetDxfFile(string Id, string ApplicationTempFolder, string qpdParams)
        {
            return repo.GeneratePicOrCadDrawing<string>(Id, ApplicationTempFolder, qpdParams, false, false);
        }

#if !MC2017
        public async Task<string> GetDxfFileAsync(string Id, string ApplicationTempFolder, string qpdParams)
        {
            return await repo.GeneratePicOrCadDrawingAsync<string>(Id, ApplicationTempFolder, qpdParams, false, false);
        }
#endif

        public string GetQpdParams(string Id)
        {
            return repo.GetQModelParameters(Id);
        }
        
        public string GetQattribute(string pid, string pCode, string desc)
        {
            return repo.GetQAttribute(pid, pCode, desc);
        }

        public MemoryStream GetQmodelAsStream(string pid, string qpdParams)
        {
            return repo.GetQmodelAsStream(pid, qpdParams);
        }
    }
}
