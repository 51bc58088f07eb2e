/*
 * Marks a product variant as selected by setting its Selected text to "1".
 */
namespace BelviLix.Plugins.Models.Extensions
{
    public static class ProductVariantExtensions
    {
        public static void Select(this ProductVariant productVariant)
        {
            productVariant.Selected = "1";
        }
    }
}
