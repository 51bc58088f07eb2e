/*
 * Holds an insulation's codes and descriptions and its thickness in millimetres.
 */
namespace BelviLix.Plugins.Models.Provision
{
    public class MepInsulation 
    {
        public string UniqueId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string NationalCode { get; set; }
        public string MaterialCode { get; set; }
        public string CoatingMaterialCode { get; set; }
        public double ThicknessMm { get; set; }
    }
}
