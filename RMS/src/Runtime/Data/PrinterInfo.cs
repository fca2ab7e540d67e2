/*
 * A serializable printer record holding the name, paper width and default flag; the private
 * parameterless constructor lets protobuf-net create instances when deserializing.
 */
using ProtoBuf;

namespace RMS.Runtime.Data
{
    [ProtoContract]
    public class PrinterInfo
    {
        [ProtoMember(1)] public string PrinterName { get; private set; }
        [ProtoMember(2)] public int PaperWidth { get; private set; }
        [ProtoMember(3)] public bool IsDefault { get; private set; }

        private PrinterInfo() { }

        public PrinterInfo(string printerName, int paperWidth, bool isDefault)
        {
            this.PrinterName = printerName;
            this.PaperWidth = paperWidth;
            this.IsDefault = isDefault;
        }
    }
}
