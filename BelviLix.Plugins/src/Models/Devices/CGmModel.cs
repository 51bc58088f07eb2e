namespace Devices.Models
{
    /// <summary>
    /// One 28-byte frame of a product geometry model: node and line type and the two end points.
    /// </summary>
    public class CGmModel
    {
        public short nodetype;
        public short linetype;
        public int px1;
        public int px2;
        public int py1;
        public int py2;
        public int pz1;
        public int pz2;
    }
}
