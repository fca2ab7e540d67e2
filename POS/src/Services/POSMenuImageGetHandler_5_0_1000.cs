/*
 * Serves a menu item's image from the state cache key "menu-item:image:" plus the item ID,
 * answering an empty array when none is stored.
 */
using System;
using Shark;
using Shark.Net;
using RMS.Net;
using RMS.Runtime;
using POS.Net;

namespace POS.Services
{
	public class POSMenuImageGetHandler_5_0_1000 : POSPublicLanServiceHandler<UInt64, Byte[]>
	{
		protected override Int32 ComputeIdentifier(NetworkServiceRequestInfo<UInt64> request)
		{
			// Requests for the same image ID get the same identifier.
			return request.Data.GetHashCode();
		}

		protected override Byte[] Process(Connection connection, UInt64 id)
		{
			return RMSStateCache<Byte[]>.Retrive("menu-item:image:" + id.ToString(), new Byte[0]);
		}
	}
}
