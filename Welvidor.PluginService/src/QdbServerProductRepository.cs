/*
 * Serves a product catalogue, manufacturer list, CAD/picture drawings and model parameters by
 * querying a product-search server through CProductSearch objects. Each public member creates its
 * own search object, most of them first calling setQmodelMaxVersionId, and then walks or reads
 * server nodes. Products and Manufacturers both start at the discipline nodes and go down through
 * GetSubNodes. LoadProductTree recurses through LoadProductData, which turns server nodes into
 * ProductCategory, ProductFamily and ProductSize objects, filtered by the shared
 * CurrentManufacturer property. Drawing and parameter methods fetch a C3dGeometry for a product id
 * and hand it to QModelDraw or read values from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MagiQpdSrv;
using Welvidor.GlobalEntities;
using Qdraw;

namespace Welvidor.PluginService
{
    /// <summary>
    /// Implements both the product and the manufacturer repository interfaces over one server
    /// connection, keeping no per-call state apart from CurrentManufacturer.
    /// </summary>
    public class QdbServerProductRepository : IProductRepository, IManufacturerRepository
    {
        /// <summary>
        /// The server initializer gets the database directory here, so it runs before any search
        /// object is created by the other members.
        /// </summary>
        public QdbServerProductRepository(string DatabaseDirectoryPath)
        {
            QdpServerInitializer.Initialize(DatabaseDirectoryPath);
        }

        /// <summary>
        /// Read on every build of the product tree; null means products from every database are
        /// included, while a set value limits the tree to the database named like it.
        /// </summary>
        public ProductManufacturer CurrentManufacturer { get; set; }

        /// <summary>
        /// Nothing is cached: each read of this property rebuilds the whole tree with fresh server
        /// calls.
        /// </summary>
        public IEnumerable<ProductItem> Products
        {
            get { return LoadProductTree().AsEnumerable(); }
        }

        /// <summary>
        /// Returns an empty sequence when the server reports no size nodes for the family.
        /// </summary>
        public IEnumerable<ProductSize> GetSizeNodes(ProductFamily family)
        {
            CProductSearch ProductSearch = QdpServerProductSearch.Create();
            CProductSearchItem familyItem = new CProductSearchItem { id = family.ID };
            // Stays null unless the server call fills it; it is only read when that call returns
            // true.
            CProductSearchItem[] sizeNodes = null;
            var sizes = new List<ProductSize>();

            // When the call returns false the loop is skipped and the empty list is returned.
            if (ProductSearch.getSizeNodesOf(ref familyItem, ref sizeNodes))
            {
                foreach (CProductSearchItem node in sizeNodes)
                {
                    var size = new ProductSize
                    {
                        ID = node.id,
                        ProductCode = node.code,
                        Description = node.desc
                    };
                    sizes.Add(size);
                }
            }
            return sizes.AsEnumerable();
        }

        /// <summary>
        /// Same work as GeneratePicOrCadDrawing, moved to a background task so the caller is not
        /// blocked while the server builds geometry.
        /// </summary>
        public Task<T> GeneratePicOrCadDrawingAsync<T>(string pid, string ApplicationTempFolder, string qpdParams, bool IsPicture, bool showDimLines)
        {
            // Runs on a thread pool thread; the caller must observe the task to see exceptions.
            return Task<T>.Factory.StartNew(() => CreateDxfOrPng<T>(pid, ApplicationTempFolder, qpdParams, IsPicture, showDimLines));
        }

        /// <summary>
        /// Runs the render on the calling thread and returns whatever CreateDxfOrPng yields for T.
        /// </summary>
        public T GeneratePicOrCadDrawing<T>(string pid, string ApplicationTempFolder, string qpdParams, bool IsPicture, bool showDimLines)
        {
            return CreateDxfOrPng<T>(pid, ApplicationTempFolder, qpdParams, IsPicture, showDimLines);
        }

        /// <summary>
        /// Writes a PNG or DXF into a per-application temp subfolder and returns the result as T;
        /// the file name is random, so each call produces a new file.
        /// </summary>
        private T CreateDxfOrPng<T>(string pid, string ApplicationTempFolder, string qpdParams, bool IsPicture, bool showDimLines)
        {
            // Path.GetTempPath ends with a directory separator, so the folder name is appended
            // directly, e.g. a temp path of C:\Temp\ and "App" give C:\Temp\App.
            string tempFolder = Path.GetTempPath() + ApplicationTempFolder;
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);

            // A new GUID per call keeps concurrent renders from overwriting each other's files in
            // the shared temp folder.
            string filePath = tempFolder + "\\pic_" + Guid.NewGuid().ToString();
            if (IsPicture)
                filePath += ".png";
            else
                filePath += ".dxf";

            CProductSearch ProductSearch = QdpServerProductSearch.Create();
            // The version cap is set before the geometry is fetched so that the fetch uses it.
            ProductSearch.setQmodelMaxVersionId((short)1306);
            CProductSearchItem item = new CProductSearchItem { id = pid };
            C3dGeometry geometry = new C3dGeometry();
            // Fills geometry for pid; both output branches below render from it.
            ProductSearch.getProductGeometry(ref item, ref geometry);

            // T selects the PNG output target: a new MemoryStream for MemoryStream, the file path
            // for string, and default otherwise.
            T target = default(T);
            if (typeof(T) == typeof(MemoryStream))
                target = (T)Activator.CreateInstance(typeof(T));
            if (typeof(T) == typeof(string))
                target = (T)(object)filePath;

            QModelDraw draw = new QModelDraw();
            // Pictures always use the top-left view and fixed size and colour arguments; only
            // qpdParams and showDimLines vary per call.
            if (IsPicture)
                return draw.CreatePNGFile<T>(new ViewDirection { direction = eViewDirection.TopLeft }, geometry, target, qpdParams, 800, 600, showDimLines, 255, 255, 255);
            else
                return (T)(object)draw.CreateDXFFile(geometry, filePath, qpdParams);
        }

        /// <summary>
        /// Returns the product's model parameter set as one string, the same form GetQmodelAsStream
        /// accepts as qmodelParam.
        /// </summary>
        public string GetQModelParameters(string pid)
        {
            CProductSearch ProductSearch = new CProductSearch();
            ProductSearch.setQmodelMaxVersionId((short)1306);
            CProductSearchItem item = new CProductSearchItem { id = pid };
            C3dGeometry geometry = new C3dGeometry();
            // If the geometry writes nothing into it, the empty string is returned.
            string parameters = "";
            ProductSearch.getProductGeometry(ref item, ref geometry);
            geometry.getQmodelParameterSetValues(ref parameters);
            return parameters;
        }

        /// <summary>
        /// Looks up one property of the product identified by both id and code, returning its text
        /// value or throwing when it cannot.
        /// </summary>
        public string GetQAttribute(string pid, string pCode, string whatToGet)
        {
            CProductSearch ProductSearch = new CProductSearch();
            ProductSearch.setQmodelMaxVersionId((short)1306);
            CProductSearchItem item = new CProductSearchItem { id = pid, code = pCode };
            // Preallocated to 40 entries, so FirstOrDefault assumes every returned element is
            // non-null.
            CPropertyItem[] properties = new CPropertyItem[40];
            ProductSearch.getProductPropertiesInfo(ref item, ref properties);

            // Matches by substring of the description, so the first property whose description
            // contains whatToGet wins.
            CPropertyItem property = properties.FirstOrDefault(i => i.desc.Contains(whatToGet));
            // Both failures raise a plain Exception, so callers cannot tell them apart by type,
            // only by message.
            if (property == null)
                throw new Exception("Cannot find property with that desc.");

            // A matching property with an empty text value is treated as unreadable rather than
            // returned as "".
            if (property.txtValue != string.Empty)
                return property.txtValue;
            else
                throw new Exception("Cannot determine property type.");
        }

        /// <summary>
        /// Builds the product's model with the given parameter string applied and returns it in a
        /// new MemoryStream that the caller owns and must dispose.
        /// </summary>
        public MemoryStream GetQmodelAsStream(string pid, string qmodelParam)
        {
            CProductSearch ProductSearch = new CProductSearch();
            ProductSearch.setQmodelMaxVersionId((short)1306);
            CProductSearchItem item = new CProductSearchItem { id = pid };
            C3dGeometry geometry = new C3dGeometry();
            ProductSearch.getProductGeometry(ref item, ref geometry);
            // Parameters must be applied before getQModel so the stream reflects them.
            geometry.setQmodelParameterSetValues(qmodelParam);
            MemoryStream stream = new MemoryStream();
            geometry.getQModel(ref stream);
            return stream;
        }

        public IEnumerable<ProductManufacturer> Manufacturers
        {
            get
            {
                // A new search object is made on each read, so each read of Manufacturers queries
                // the server again.
                CProductSearch productSearch = QdpServerProductSearch.Create();
                productSearch.setQmodelMaxVersionId((short)1306);

                // Walks the tree from the discipline nodes but does not descend below database
                // nodes, then keeps one database node per description, so each manufacturer name
                // appears once with the first ID found.
                var manufacturers = TopLevelNodes(productSearch)
                    .GetDescendants(node => node.isDatabase() ? null : GetSubNodes(node, productSearch))
                    .Where(node => node.isDatabase())
                    .GroupBy(node => node.desc, node => node)
                    .Select(group => group.First())
                    .Select(node => new ProductManufacturer
                    {
                        ID = node.id,
                        Name = node.desc
                    })
                    .AsEnumerable();

                return manufacturers;
            }
        }

        /// <summary>
        /// Starts from an empty array so a node without children yields an empty sequence rather
        /// than null, which lets the recursive walks stop at leaves.
        /// </summary>
        private IEnumerable<CProductSearchItem> GetSubNodes(CProductSearchItem Node, CProductSearch ProductSearch)
        {
            CProductSearchItem[] subNodes = new CProductSearchItem[0];
            ProductSearch.getSubNodesOf(ref Node, ref subNodes);
            return subNodes.AsEnumerable();
        }

        /// <summary>
        /// Same pattern for the roots: an empty array stays empty if the server reports no
        /// disciplines.
        /// </summary>
        private IEnumerable<CProductSearchItem> TopLevelNodes(CProductSearch ProductSearch)
        {
            CProductSearchItem[] nodes = new CProductSearchItem[0];
            ProductSearch.getDisciplineNodes(ref nodes);
            return nodes.AsEnumerable();
        }

        /// <summary>
        /// Builds the full category tree from the discipline nodes, keeping only branches that lead
        /// to at least one product family.
        /// </summary>
        private List<ProductItem> LoadProductTree()
        {
            var productTree = new List<ProductItem>();
            CProductSearch ProductSearch = QdpServerProductSearch.Create();
            ProductSearch.setQmodelMaxVersionId((short)1306);

            foreach (CProductSearchItem node in TopLevelNodes(ProductSearch))
            {
                // The property value is passed down explicitly, so the whole recursion filters
                // with the value read at the start of this build.
                ProductItem item = LoadProductData(node, ProductSearch, CurrentManufacturer);
                if (item != null)
                    productTree.Add(item);
            }
            return productTree;
        }

        private ProductItem LoadProductData(CProductSearchItem Node, CProductSearch ProductSearch, ProductManufacturer CurrentManufacturer)
        {
            // Returning null here, like every other null return in this method, makes the caller
            // simply leave the node out.
            if (Node == null || ProductSearch == null)
                return null;

            // Category-like nodes become ProductCategory entries. Database nodes are flattened:
            // their children are attached directly to the parent category.
            if (Node.isDiscipline() || Node.isProductGroup() || Node.isProductClass() || Node.isDatabase())
            {
                var category = new ProductCategory
                {
                    ID = Node.id,
                    Description = Node.desc,
                    Type = Node.isDiscipline() ? ItemType.Discipline
                        : Node.isDatabase() ? ItemType.Database
                        : Node.isProductGroup() ? ItemType.ProductGroup
                        : Node.isProductClass() ? ItemType.ProductClass
                        : ItemType.Unknown,
                    PartClassID = Node.pcId()
                };

                var subItems = new List<ProductItem>();
                foreach (CProductSearchItem subNode in GetSubNodes(Node, ProductSearch))
                {
                    if (subNode.isDatabase())
                    {
                        // With a current manufacturer set, only the database whose description
                        // equals its name is included. With none set, every database is included.
                        if (CurrentManufacturer != null && subNode.desc != CurrentManufacturer.Name)
                            continue;

                        foreach (CProductSearchItem databaseNode in GetSubNodes(subNode, ProductSearch))
                        {
                            ProductItem item = LoadProductData(databaseNode, ProductSearch, CurrentManufacturer);
                            if (item != null)
                                subItems.Add(item);
                        }
                    }
                    else
                    {
                        ProductItem item = LoadProductData(subNode, ProductSearch, CurrentManufacturer);
                        if (item != null)
                            subItems.Add(item);
                    }
                }

                // A category without any family among its descendants is dropped by returning
                // null, so empty branches never reach the tree.
                bool hasFamilies = subItems
                    .GetDescendants(item => item is ProductCategory ? (item as ProductCategory).SubProductItems : null)
                    .Any(item => item is ProductFamily);

                if (!hasFamilies)
                    return null;

                category.SubProductItems = subItems.AsEnumerable();
                return category;
            }
            else if (Node.isProductFamily() || Node.isProductSubFamily())
            {
                // Families are never filtered out, even with no children, and their children are
                // not checked for a manufacturer.
                var family = new ProductFamily
                {
                    ID = Node.id,
                    Description = Node.desc,
                    ProductCode = Node.code,
                    PartClassID = Node.pcId()
                };

                var subItems = new List<ProductItem>();
                foreach (CProductSearchItem subNode in GetSubNodes(Node, ProductSearch))
                {
                    ProductItem item = LoadProductData(subNode, ProductSearch, CurrentManufacturer);
                    if (item != null)
                        subItems.Add(item);
                }

                family.SubProductItems = subItems.AsEnumerable();
                return family;
            }
            else if (Node.isProductSize())
            {
                // Sizes are leaves: their server sub-nodes are never requested.
                return new ProductSize
                {
                    ID = Node.id,
                    ProductCode = Node.code,
                    Description = Node.desc
                };
            }

            // Node kinds not handled above are skipped by the callers.
            return null;
        }
    }
}
