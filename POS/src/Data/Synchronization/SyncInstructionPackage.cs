/*
 * Wraps one sync instruction for transport. Create serializes the instruction into bytes and
 * records the code registered for its type. The Instruction property later uses that code to find
 * the type and deserialize the bytes. ID and ShopID together form the package's SyncID.
 */
namespace POS.Data.Synchronization
{
    using ProtoBuf;
    using Shark.Runtime.Serialization;
    using Serializer = Shark.Runtime.Serialization.Serializer;
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    [ProtoContract]
    [DataContract]
    public class SyncInstructionPackage
    {
        [ProtoMember(1)]
        [DataMember]
        public UInt64 ID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public UInt64 ShopID { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        byte[] InstructionData { get; set; }

        [ProtoMember(4)]
        [DataMember]
        public Int32 InstructionCode { get; private set; }

        /// <summary>
        /// Caches the result of the first Instruction read, including a null result.
        /// </summary>
        object instruction = null;

        private SyncInstructionPackage() { }

        public SyncID SyncID
        {
            get
            {
                return new SyncID(this.ShopID, this.ID);
            }
        }

        public SyncInstruction Instruction
        {
            get
            {
                // Deserialization runs only while raw bytes remain. They are cleared after the
                // first read, so later reads return the cached value, and a package serialized
                // afterwards carries no instruction bytes.
                if (InstructionData != null)
                {
                    var stream = new MemoryStream(InstructionData);

                    try
                    {
                        // An unregistered code or a SerializationException leaves the instruction
                        // null.
                        if (SyncInstructionContract.Get(InstructionCode) != null)
                        {
                            this.instruction = Serializer.Default.Deserialize(stream, SyncInstructionContract.Get(InstructionCode));
                        }
                        else
                        {
                            this.instruction = null;
                        }

                        stream.Close();
                    }
                    catch (SerializationException) { stream.Close(); this.instruction = null; }
                    
                    InstructionData = null;

                    // An object whose registered type does not derive from SyncInstruction is
                    // dropped, so the cast below cannot fail.
                    if (this.instruction != null && !(this.instruction is SyncInstruction)) this.instruction = null;
                }

                return (SyncInstruction)this.instruction;
            }
        }

        private SyncInstructionPackage(UInt64 id, UInt64 shopID, Int32 instructionCode, byte[] instructionData)
        {
            this.ID = id;
            this.ShopID = shopID;
            this.InstructionCode = instructionCode;
            this.InstructionData = instructionData;
        }

        public static SyncInstructionPackage Create(UInt64 id, UInt64 shopID, SyncInstruction instruction)
        {
            // Returns null for a null instruction or when serialization throws
            // SerializationException. An instruction of an unregistered type is packed with code
            // 0.
            if (instruction == null) return null;

            var stream = new MemoryStream();
            var start = DateTime.Now;

            try
            {
                Serializer.Default.Serialize(stream, instruction);
            }
            catch (SerializationException) { return null; }

            var instructionPackage = new SyncInstructionPackage(id, shopID, instruction.InstructionCode, stream.ToArray());

            stream.Close();

            return instructionPackage;
        }
    }
}
