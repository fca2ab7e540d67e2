/*
 * Describes a printable table: column headers, rows, per-column wrap, ellipsis and alignment
 * settings, header and body border flags, and cell spacing. It is serializable through
 * protobuf-net and DataContract.
 */
using System;

using System.Runtime.Serialization;

using ProtoBuf;

namespace RMS.Data
{
	[ProtoContract, DataContract]
	public class PrintTableData
	{
		#region Attributes
		[ProtoMember(1), DataMember]
		public String[] Columns { get; set; }

		[ProtoMember(2), DataMember]
		public PrintTableRowData[] Rows { get; set; }
		
		[ProtoMember(3), DataMember]
		public Boolean[] ColWraps { get; set; }

		[ProtoMember(4), DataMember]
		public Boolean[] ColEllipsis { get; set; }

		[ProtoMember(5), DataMember]
		public Alignment[] ColAligns { get; set; }

		[ProtoMember(6), DataMember]
		public Boolean DrawHeaderBorder { get; set; }

		[ProtoMember(7), DataMember]
		public Boolean DrawBodyBorder { get; set; }

		[ProtoMember(8), DataMember]
		public Single CellSpacing { get; set; }
		#endregion

		/// <summary>
		/// Starts every array empty rather than null, so readers can loop over a fresh table
		/// without null checks.
		/// </summary>
		public PrintTableData()
		{
			Columns = new String[0];
			Rows = new PrintTableRowData[0];
			ColWraps = new Boolean[0];
			ColEllipsis = new Boolean[0];
			ColAligns = new Alignment[0];
			DrawBodyBorder = false;
			DrawBodyBorder = false;
			CellSpacing = 0.0f;
		}
	}
}
