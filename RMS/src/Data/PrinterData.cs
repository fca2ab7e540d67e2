/*
 * Stores a printer's configuration: its printing group and area IDs, default flag, paper width and
 * timestamps, serializable through protobuf-net and DataContract. The constructor is private, so
 * instances come only from Create, which is the only place the properties are set.
 */
using System;

using System.Runtime.Serialization;

using ProtoBuf;

namespace RMS.Data
{
	[ProtoContract, DataContract]
	public class PrinterData : IUniqueID, IHistorical, ICloneable<PrinterData>
	{
		#region Attributes
		[ProtoMember(1), DataMember]
		public UInt64 ID { get; private set; }

		[ProtoMember(2), DataMember]
		public String Name { get; private set; }

		[ProtoMember(3), DataMember]
		public UInt64[] GroupIDs { get; private set; }

		[ProtoMember(4), DataMember]
		public UInt64[] AreaIDs { get; private set; }

		[ProtoMember(5), DataMember]
		public Boolean IsDefault { get; private set; }

		[ProtoMember(6), DataMember]
		public UInt32 PaperWidth { get; private set; }

		[ProtoMember(7), DataMember]
		public DateTime CreationTime { get; private set; }

		[ProtoMember(8), DataMember]
		public DateTime LastUpdate { get; private set; }
		#endregion

		#region Methods
		private PrinterData() { }

		/// <summary>
		/// Takes paperWidth before isDefault, the reverse of the property order.
		/// </summary>
		public static PrinterData Create(UInt64 id, String name, UInt64[] groupIDs, UInt64[] areaIDs, UInt32 paperWidth, Boolean isDefault, DateTime creationTime, DateTime lastUpdate)
		{
			PrinterData data = new PrinterData();

			data.ID = id;
			data.Name = name;
			data.PaperWidth = paperWidth;
			data.GroupIDs = groupIDs;
			data.AreaIDs = areaIDs;
			data.IsDefault = isDefault;
			data.CreationTime = creationTime;
			data.LastUpdate = lastUpdate;

			return data;
		}
		
		/// <summary>
		/// The copy shares the GroupIDs and AreaIDs arrays with the original, so changing an
		/// element in one shows in the other.
		/// </summary>
		public PrinterData Clone() { return Create(ID, Name, GroupIDs, AreaIDs, PaperWidth, IsDefault, CreationTime, LastUpdate); }
		#endregion
	}
}
