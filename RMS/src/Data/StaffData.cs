/*
 * Stores a staff member's ID, name, password, permissions, working area IDs and timestamps,
 * serializable through protobuf-net and DataContract. The private constructor leaves Create as the
 * only place these values are set.
 */
using System;

using System.Runtime.Serialization;

using ProtoBuf;

namespace RMS.Data
{
	[ProtoContract, DataContract]
	public class StaffData : IHistorical, IUniqueID, ICloneable<StaffData>
	{
		#region Attributes
		/// <summary>
		/// Protobuf field numbers identify members in stored data, so they must stay fixed once
		/// records exist.
		/// </summary>
		[ProtoMember(1), DataMember]
		public UInt64 ID { get; private set; }

		[ProtoMember(2), DataMember]
		public String Name { get; private set; }

		[ProtoMember(3), DataMember]
		public String Password { get; private set; }

		[ProtoMember(4), DataMember]
		public StaffPermissions Permissions { get; private set; }

		[ProtoMember(5), DataMember]
		public UInt64[] WorkingAreas { get; private set; }

		[ProtoMember(6), DataMember]
		public DateTime CreationTime { get; private set; }

		[ProtoMember(7), DataMember]
		public DateTime LastUpdate { get; private set; }
		#endregion

		#region Methods
		private StaffData() { }

		public static StaffData Create(UInt64 id, String name, String password, StaffPermissions permissions, UInt64[] workingAreas, DateTime creationTime, DateTime lastUpdate)
		{
			StaffData data = new StaffData();

			data.ID = id;
			data.Name = name;
			data.Password = password;
			data.Permissions = permissions;
			data.WorkingAreas = workingAreas;
			data.CreationTime = creationTime;
			data.LastUpdate = lastUpdate;

			return data;
		}
		
		/// <summary>
		/// The copy shares the WorkingAreas array with the original, so a change to an element
		/// shows through both.
		/// </summary>
		public StaffData Clone() { return Create(ID, Name, Password, Permissions, WorkingAreas, CreationTime, LastUpdate); }
		#endregion
	}
}
