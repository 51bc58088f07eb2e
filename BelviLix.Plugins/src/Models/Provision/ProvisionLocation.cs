/*
 * Holds a point as three doubles, X, Y and Z.
 */
namespace BelviLix.Plugins.Models.Provision
{
    public class ProvisionLocation
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
