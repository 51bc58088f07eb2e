namespace Brarania.BusinessLayerEntities
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class used for storing data regarding materials available for production.
    /// </summary>
    [DataContract]
    public class Material
    {
        [DataMember]
        public uint ID { get; set; }
        /// <summary>
        /// Not a DataMember, so it is left out of data contract serialization.
        /// </summary>
        public string MaterialUIstring { get; set; }
    }
}
