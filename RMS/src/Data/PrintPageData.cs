/*
 * Holds one printable page as an ID plus the table fragments that make it up, serializable through
 * protobuf-net and DataContract.
 */
using System;

using System.Runtime.Serialization;

using ProtoBuf;

namespace RMS.Data
{
	[ProtoContract, DataContract]
	public class PrintPageData
	{
		#region Attributes
		[ProtoMember(1), DataMember]
		public UInt64 ID { get; private set; }

		[ProtoMember(2), DataMember]
		public PrintTableData[] Fragments { get; private set; }
		#endregion

		#region Methods
		private PrintPageData() { }

		public PrintPageData(UInt64 id, params PrintTableData[] fragments)
		{
			ID = id;
			Fragments = fragments;
		}
		#endregion
	}
}
