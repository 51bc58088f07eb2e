namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// A product to add to the MEP CAD project: its QPD class, user code, family and variant.
    /// </summary>
    public class MagiDevice
    {
        public string ClassName { get; set; }
        public string UserCode { get; set; }
        public string FamilyId { get; set; }
        public string VariantId { get; set; }
    }
}
