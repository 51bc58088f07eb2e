using System;
using System.Runtime.Serialization;

namespace Brarania.BusinessLayerEntities
{
    /// <summary>
    /// One side of a hood: whether it is closed by a side plate, and whether it has a jacket.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Cover
    {
        [DataMember] public bool hasSide { get; set; }
        [DataMember] public bool hasJackect { get; set; }
    }

    /// <summary>
    /// A processing hole in a hood, in hood coordinates (mm): a circle when Diameter is at least
    /// 0.010, otherwise a Length x Width rectangle. A new Hole is empty, which frees its slot.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Hole
    {
        [DataMember] public double PosX { get; set; }
        [DataMember] public double PosY { get; set; }
        [DataMember] public double Length { get; set; }
        [DataMember] public double Width { get; set; }
        [DataMember] public double Diameter { get; set; }

        public bool IsValid()
        {
            return Diameter >= 0.010 || (Length > 0 && Width > 0);
        }
    }
}
