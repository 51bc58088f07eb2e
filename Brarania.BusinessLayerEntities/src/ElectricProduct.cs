namespace Brarania.BusinessLayerEntities
{
    using System;
    using System.Runtime.Serialization;
    // QPD

    /// <summary>
    /// Based class for classes that store data regarding electrotechnical products (products that can be powered from supply.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class ElectricProduct:QPDProduct
    {
        /// <summary>
        /// Carries no data of its own; it exists as a base for electric products.
        /// </summary>
        public ElectricProduct()
        {

        }

        public ElectricProduct DeepClone()
        {
            return Utils.DeepClone(this);
        }
    }
}
