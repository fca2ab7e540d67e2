/*
 * Wraps the cell texts of one table row so they can be stored through protobuf-net. The array can
 * be reached only through the two implicit conversions.
 */
using System;


using ProtoBuf;

namespace RMS.Data
{
	[ProtoContract]
	public class PrintTableRowData
	{
		#region Attributes
		[ProtoMember(1)]
		private String[] Columns { get; set; }
		#endregion

		public PrintTableRowData() { }

		/// <summary>
		/// A null row or a missing array converts to an empty array.
		/// </summary>
		public static implicit operator String[](PrintTableRowData data) { return data == null || data.Columns == null ? new String[0] : data.Columns; }
		public static implicit operator PrintTableRowData(String[] data) { return new PrintTableRowData() { Columns = data }; }
	}
}
