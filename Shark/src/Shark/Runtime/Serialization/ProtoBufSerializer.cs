/*
 * Implements the serializer contract with protobuf-net. Each method makes one protobuf-net call.
 * It rethrows a ProtoException, InvalidOperationException or NotSupportedException as a
 * SerializationException that holds the original as its inner exception, so callers can catch a
 * single type. Any other exception, such as a stream I/O error, passes through unchanged.
 */
using ProtoBuf;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Shark.Runtime.Serialization
{
    public class ProtoBufSerializer : Serializer
    {
        public override void Serialize(Stream output, object data)
        {
            try
            {
                // Without a prefix a message has no end marker, so reading it back with
                // Deserialize consumes the rest of the stream.
                ProtoBuf.Serializer.NonGeneric.Serialize(output, data);
            }
            catch (ProtoException ex)
            {
                throw new SerializationException("Could not serialize data with protocol buffer", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new SerializationException("Could not serialize data with protocol buffer", ex);
            }
            catch (NotSupportedException ex)
            {
                throw new SerializationException("Could not serialize data with protocol buffer", ex);
            }
        }

        public override void SerializeWithLengthPrefix<T>(Stream output, T data)
        {
            try
            {
                // Fixed32 writes a four-byte length before the message, so a 10-byte message takes
                // 14 bytes. This lets a reader stop at the message's end, as CacheEntry relies on
                // after its 16-byte header.
                ProtoBuf.Serializer.SerializeWithLengthPrefix(output, data, PrefixStyle.Fixed32);
            }
            catch (ProtoException ex)
            {
                throw new SerializationException("Could not serialize data with protocol buffer", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new SerializationException("Could not serialize data with protocol buffer", ex);
            }
            catch (NotSupportedException ex)
            {
                throw new SerializationException("Could not serialize data with protocol buffer", ex);
            }
        }

        public override object Deserialize(Stream input, Type type)
        {
            try
            {
                // The target type is chosen at runtime and the result is returned as object.
                return ProtoBuf.Serializer.NonGeneric.Deserialize(type, input);
            }
            catch (ProtoException ex)
            {
                throw new SerializationException("Could not deserialize data with protocol buffer", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new SerializationException("Could not deserialize data with protocol buffer", ex);
            }
            catch (NotSupportedException ex)
            {
                throw new SerializationException("Could not deserialize data with protocol buffer", ex);
            }
        }

        public override T DeserializeWithLengthPrefix<T>(Stream input)
        {
            try
            {
                // The prefix style must match the Fixed32 used when writing, or the length is
                // misread.
                return ProtoBuf.Serializer.DeserializeWithLengthPrefix<T>(input, PrefixStyle.Fixed32);
            }
            catch (ProtoException ex)
            {
                throw new SerializationException("Could not deserialize data with protocol buffer", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new SerializationException("Could not deserialize data with protocol buffer", ex);
            }
            catch (NotSupportedException ex)
            {
                throw new SerializationException("Could not deserialize data with protocol buffer", ex);
            }
        }
    }
}
