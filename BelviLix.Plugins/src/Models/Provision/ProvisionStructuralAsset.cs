/*
 * Holds a structural material density in kg/m³. The serializer omits it when it is 0.
 */
namespace BelviLix.Plugins.Models.Provision
{
    public class ProvisionStructuralAsset
    {
        public double DensityKgM3 { get; set; }
        
        public bool ShouldSerializeDensityKgM3()
        {
            return DensityKgM3 != 0;
        }
        
    }
}
