/*
 * Describes a structural element and its material and fire rating for output. The material asset
 * is written only when it has a density.
 */
namespace BelviLix.Plugins.Models.Provision
{
    public class StructuralElement
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string MaterialName { get; set; }
        public string MaterialCategory { get; set; }
        public string MaterialClass { get; set; }
        public string FireRating { get; set; }
        public ProvisionStructuralAsset StructuralAsset { get; set; }

        /// <summary>
        /// Drops the asset also when its density is 0. Density is the asset's only member, so
        /// writing it would give an empty object.
        /// </summary>
        public bool ShouldSerializeStructuralAsset()
        {
            // Leaves the asset out when StructuralAsset is null.
            return StructuralAsset != null && StructuralAsset.ShouldSerializeDensityKgM3();
        }
    }
}
