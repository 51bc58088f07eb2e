using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Welvidor.GlobalEntities
{
    public interface ISerializer<T>
    {
        string Serialize(T obj);
        T DeSerialize(string data);
    }

    /// <summary>
    /// A product of the QPD product database with the parameter string that sizes it.
    /// </summary>
    public interface IQpdProduct
    {
        string QpdServerID { get; set; }
        string ProductCode { get; set; }
        string QpdClassId { get; set; }
        string QpdParams { get; set; }
        string InfoTextId { get; set; }
        string GenerateQPDParams();
    }

    /// <summary>
    /// Placement of a product in the drawing and the handle of its drawing object.
    /// </summary>
    public interface IProductGeometry
    {
        Point3D Position { get; set; }
        Vector3D Direction { get; set; }
        Vector3D Normal { get; set; }
        string Handle { get; set; }
    }

    /// <summary>
    /// The kinds of node in the product database tree. Object stands for the product classes,
    /// the nodes that group the families of one kind of object.
    /// </summary>
    public enum ItemType
    {
        Discipline,
        Database,
        ProductGroup,
        ProductClass,
        Unknown,
        Object = ProductClass
    }

    public class ProductItem
    {
        public string ID { get; set; }
        public string ProductCode { get; set; }
        public string Description { get; set; }
        public ItemType Type { get; set; }
        public MagiQpdSrv.partClassId PartClassID { get; set; }
        public IEnumerable<ProductItem> SubProductItems { get; set; }
    }

    public class ProductCategory : ProductItem
    {
    }

    public class ProductFamily : ProductItem
    {
    }

    public class ProductSize : ProductItem
    {
    }

    public class ProductManufacturer
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
