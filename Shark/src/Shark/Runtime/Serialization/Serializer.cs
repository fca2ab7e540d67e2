/*
 * Defines the four operations every serializer provides: plain and length-prefixed writing, each
 * with a matching read. Data must be read back with the same pair that wrote it.
 */
using System;
using System.IO;

namespace Shark.Runtime.Serialization
{
    public abstract class Serializer
    {
        private static Serializer _Default = new ProtoBufSerializer();

        public abstract void Serialize(Stream output, object data);
        public abstract void SerializeWithLengthPrefix<T>(Stream output, T data);
        public abstract object Deserialize(Stream input, Type type);
        public abstract T DeserializeWithLengthPrefix<T>(Stream input);

        public static Serializer Default
        {
            get { return _Default; }
            set
            {
                // Null is ignored, so Default, which starts as a ProtoBufSerializer, is never
                // null.
                if (value != null) _Default = value;
            }
        }
    }
}
