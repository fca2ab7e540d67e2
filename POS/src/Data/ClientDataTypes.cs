namespace POS.Data
{
	/// <summary>
	/// Client-server transferable data types.
	/// </summary>
	public enum ClientDataTypes
	{
		/// <summary>
		/// The explicit value identifies this type between client and server, so it must not
		/// change.
		/// </summary>
		TableLocks = 6
	}
}
