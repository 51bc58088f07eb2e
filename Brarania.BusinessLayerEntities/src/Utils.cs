using System.Windows.Media.Media3D;
namespace Brarania.BusinessLayerEntities
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// Utils is a class used for providing a static method that can make a deep clone of an object.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// This method performs a deep clone, serializing the object to memory and deserializing it to a new object.
        /// </summary>
        /// <param name="obj">The object to be cloned.</param>
        /// <returns>Clone of the input object.</returns>
        public static T DeepClone<T>(T obj) where T : class
        {
            // Copies obj by serializing it to memory and reading it back; every type in the graph
            // must be serializable.
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter;
                formatter = new BinaryFormatter();

                // The binder resolves each type against this assembly, so the copy binds to the
                // currently loaded types.
                formatter.Binder = new SelectableDeserializationBinder();
                formatter.Serialize(ms, obj);
                ms.Position = 0;

                try
                {
                    T rt = formatter.Deserialize(ms) as T;

                    return rt;
                }
                catch (Exception ex)
                {
                    // Rethrowing this way resets the stack trace of the deserialization error.
                    throw ex;
                }
            }
        }

        private sealed class SelectableDeserializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type typeToDeserialize = null;
                string assemblyLocation = Assembly.GetExecutingAssembly().FullName;
                typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, assemblyLocation));

                // If the type is not found, the assembly name is retried with "ValreRen" replaced
                // by "IRTParams"; null is returned if that also fails.
                if (typeToDeserialize == null)
                {
                    assemblyLocation = assemblyLocation.Replace("ValreRen", "IRTParams");
                    typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, assemblyLocation));
                }
                return typeToDeserialize;
            }
        }
    }
}
