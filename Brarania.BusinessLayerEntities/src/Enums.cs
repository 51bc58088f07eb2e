namespace Brarania.BusinessLayerEntities
{
    /// <summary>Air side of a device.</summary>
    public enum eAirSide
    {
        Supply,
        Extract
    }

    /// <summary>Shape of an obstacle (other part); NULL means none is chosen yet.</summary>
    public enum eGeometryType
    {
        NULL = -1,
        Rectangular,
        Circular
    }

    public enum eElectricProductType
    {
        NONE,
        LIGHT,
        DISTRIBUTION_BOX
    }

    /// <summary>Mounting of a light; the value is written to the QPD parameter "MT".</summary>
    public enum eMountType
    {
        NONE,
        C1,
        C2,
        C3,
        C4,
        PendantEvacF
    }

    /// <summary>Kinds of product in a package. The names are written into saved files.</summary>
    public enum ProductTypes
    {
        Hood,
        Device,
        Light,
        DistributionBox,
        Obstacle
    }
}
