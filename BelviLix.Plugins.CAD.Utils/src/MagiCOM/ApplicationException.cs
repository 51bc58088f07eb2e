/*
 * Serializable exception for the MagiCOM namespace, with default, message-only and deserialization
 * constructors that each hand straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace BelviLix.Plugins.MagiCOM
{
    [Serializable]
    public class ApplicationException : Exception
    {
        public ApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ApplicationException(string message) : base(message) { }
        public ApplicationException() { }
    }
}
