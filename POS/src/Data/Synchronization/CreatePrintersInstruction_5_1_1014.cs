/*
 * Carries PrinterData_5_1_1014 records for creation as protobuf field 1; it is marked Obsolete
 * with a message, so any code that uses it compiles with that message shown as a warning.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using System;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    [Obsolete("This class is deprecated. Use CreatePrinterInstruction instead.")]
    public class CreatePrintersInstruction_5_1_1014 : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public PrinterData_5_1_1014[] Printers { get; private set; }

        private CreatePrintersInstruction_5_1_1014()
        {

        }

        public CreatePrintersInstruction_5_1_1014(params PrinterData_5_1_1014[] printers)
        {
            Printers = printers;
        }
    }
}
