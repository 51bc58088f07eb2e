/*
 * Converts the five product entity types to text and back by putting a small JSON header that
 * names the product type in front of the entity's own JSON. Serialize gets that name from the
 * object's runtime type. DeSerialize reads the name back from the first line and picks the
 * concrete type to deserialize into. Both directions build and parse the header with the same two
 * fragment fields, so changing one side breaks round trips.
 */
using System;
using System.Collections.Generic;
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;
using System.IO;
namespace Brarania.BusinessLayerLogic
{
    public class BraraniaSelializer<T> : ISerializer<T>
    {
        static public Dictionary<ProductTypes, Type> FiletypeToType = new Dictionary<ProductTypes, Type>()
        {
            {ProductTypes.Hood, typeof(Hood)},
            {ProductTypes.Device, typeof(DeviceInfo)},
            {ProductTypes.Light, typeof(Light)},
            {ProductTypes.DistributionBox, typeof(DistributionBox)},
            {ProductTypes.Obstacle, typeof(Obstacle)}
        };

        /// <summary>
        /// Keyed by exact runtime type, so Serialize throws KeyNotFoundException for any object
        /// whose type is not one of these five, even if it derives from one.
        /// </summary>
        static public Dictionary<Type, ProductTypes> TypeToFiletype = new Dictionary<Type, ProductTypes>()
        {
            {typeof(Hood),ProductTypes.Hood},
            {typeof(DeviceInfo),ProductTypes.Device},
            {typeof(Light),ProductTypes.Light},
            {typeof(DistributionBox), ProductTypes.DistributionBox},
            {typeof(Obstacle),ProductTypes.Obstacle}
        };


        private string object_type_before = "{\"ObjectType\":\"";
        private string object_type_after = "\"},";
        public string Serialize(T obj)
        {
            // For a Light the output begins {"ObjectType":"Light"}, followed directly by the
            // entity JSON.
            string dataSerialized = object_type_before + TypeToFiletype[obj.GetType()].ToString() + object_type_after;
            dataSerialized += JsonHelper.JsonSerializer(obj);
            return dataSerialized;
        }

        public T DeSerialize(string Datastring)
        {
            StringReader stringReader = new StringReader(Datastring);
            string firstLine = stringReader.ReadLine();
            // Example: for {"ObjectType":"Light"},{...} the prefix is 15 characters long, so the
            // name runs from 15 to 20 and gives Light, and the JSON starts at 23. If the header is
            // missing, IndexOf returns -1 and Substring throws.
            int dataStartIndex = firstLine.IndexOf(object_type_before) + object_type_before.Length;
            int dataendIndex = firstLine.IndexOf(object_type_after);
            string objType = firstLine.Substring(dataStartIndex, dataendIndex - dataStartIndex);
            string jsonData = firstLine.Substring(dataendIndex+object_type_after.Length);


            // The cast through object throws InvalidCastException when the type chosen from the
            // header is not assignable to T.
            if (objType == ProductTypes.Hood.ToString()) return (T)(object)JsonHelper.JsonDeserialize<Hood>(jsonData);
            if (objType == ProductTypes.Device.ToString()) return (T)(object)JsonHelper.JsonDeserialize<DeviceInfo>(jsonData);
            if (objType == ProductTypes.Light.ToString()) return (T)(object)JsonHelper.JsonDeserialize<Light>(jsonData);
            if (objType == ProductTypes.DistributionBox.ToString()) return (T)(object)JsonHelper.JsonDeserialize<DistributionBox>(jsonData);
            if (objType == ProductTypes.Obstacle.ToString()) return (T)(object)JsonHelper.JsonDeserialize<Obstacle>(jsonData);
            

            throw new Exception("Cannot deserialize object " + objType);

        }
    }
}
