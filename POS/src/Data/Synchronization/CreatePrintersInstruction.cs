/*
 * Carries printer records to be created, as one protobuf field or data member; Printers is set
 * only by the constructor or a deserializer.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class CreatePrintersInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public PrinterData[] Printers { get; private set; }

        private CreatePrintersInstruction()
        {

        }

        public CreatePrintersInstruction(params PrinterData[] printers)
        {
            Printers = printers;
        }
    }
}
