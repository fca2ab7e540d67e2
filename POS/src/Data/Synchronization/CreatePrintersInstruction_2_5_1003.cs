/*
 * Carries PrinterData_2_5_1003 records for creation under its own protobuf contract; the Obsolete
 * attribute makes each use raise a compiler warning, and the constructor keeps the passed array as
 * is.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    [Obsolete]
    public class CreatePrintersInstruction_2_5_1003 : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public PrinterData_2_5_1003[] Printers { get; private set; }

        private CreatePrintersInstruction_2_5_1003()
        {

        }

        public CreatePrintersInstruction_2_5_1003(params PrinterData_2_5_1003[] printers)
        {
            Printers = printers;
        }
    }
}
