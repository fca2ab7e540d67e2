/*
 * Stores a named printing group with a description and its creation and update times, serializable
 * through protobuf-net and DataContract. Instances are built only through Create, because the
 * constructor is private.
 */
using System;

using System.Runtime.Serialization;

using ProtoBuf;

namespace RMS.Data
{
	[ProtoContract, DataContract]
	public class PrintingGroupData : IHistorical, IUniqueID, ICloneable<PrintingGroupData>
	{
		#region Attributes
		[ProtoMember(1), DataMember]
		public UInt64 ID { get; private set; }

		[ProtoMember(2), DataMember]
		public String Name { get; private set; }

		[ProtoMember(3), DataMember]
		public String Description { get; private set; }

		[ProtoMember(4), DataMember]
		public DateTime CreationTime { get; private set; }

		[ProtoMember(5), DataMember]
		public DateTime LastUpdate { get; private set; }
		#endregion

		#region Methods
		private PrintingGroupData() { }

		public static PrintingGroupData Create(UInt64 id, String name, String description, DateTime creationTime, DateTime lastUpdate)
		{
			PrintingGroupData data = new PrintingGroupData();

			data.ID = id;
			data.Name = name;
			data.Description = description;
			data.CreationTime = creationTime;
			data.LastUpdate = lastUpdate;

			return data;
		}
		
		/// <summary>
		/// Builds a new instance through Create with the same values, so the copy keeps the
		/// original's ID and timestamps.
		/// </summary>
		public PrintingGroupData Clone() { return Create(ID, Name, Description, CreationTime, LastUpdate); }
		#endregion
	}
}
