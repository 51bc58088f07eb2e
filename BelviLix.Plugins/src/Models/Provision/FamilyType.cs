namespace BelviLix.Plugins.Models.Provision
{
    /// <summary>
    /// Kind of a provision family: a reservation (opening) or a sealing product.
    /// </summary>
    public enum FamilyType
    {
        Undefined,
        Reservation,
        Product
    }
}
