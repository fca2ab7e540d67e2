/*
 * Downloads a menu item's image into the state cache when the cached copy is older than the item's
 * LastUpdate. It asks the RMS server when logged in, otherwise the LAN host when one is known. It
 * returns true only when a new image was stored, after also stamping "menu-item:image" with the
 * current time.
 */
using System;
using Shark.Components;
using Shark.Utilities;
using RMS.Common;
using RMS.Data;
using RMS.Runtime;
using RMS.Net;
using POS.Common;
using POS.Net;

namespace POS.Services
{
	public class POSMenuImageLoadHandler_5_0_1000 : ServiceHandler<MenuItemData, Boolean>
	{
		protected override Int32 ComputeIdentifier(ServiceRequestInfo<MenuItemData> request)
		{
			return request?.Data?.ID.GetHashCode() ?? 0;
		}

		protected override Boolean Process(ServiceRequestInfo<MenuItemData> info)
		{
			if (info.Data == null)
				return false;

			// A missing cache entry reports BeginOfTime, so it counts as stale unless the item's
			// LastUpdate is no later than that.
			if (RMSStateCache<Byte[]>.GetLastModifiedUtc("menu-item:image:" + info.Data.ID, GlobalSettings.BeginOfTime) >= info.Data.LastUpdate)
				return false;

			Byte[] response = null;
			if (RMSCommunicator.IsLoggedIn)
				response = RMSCommunicator.Request<UInt64, Byte[]>("RMS.MenuItem.Image:Get", info.Data.ID, new Byte[0]);
			else if(Client.HostEndPoint != null)
				response = Client.RequestCasual<Byte[]>("POS.Menu.Image.Get_5_0_1000", info.Data.ID, new Byte[0]);

			// A null or empty reply counts as failure and is logged under Host or Client,
			// depending on the login state.
			if (response == null || response.Length == 0)
			{
				if (RMSCommunicator.IsLoggedIn)
					Log<Host>.Error("Menu item image is not loaded", "Item: " + info.Data.Name + " (#" + info.Data.ID + ")");
				else
					Log<Client>.Error("Menu item image is not loaded", "Item: " + info.Data.Name + " (#" + info.Data.ID + ")");
				return false;
			}

			// The image is stored with the item's LastUpdate as its modification time, which is
			// the value the staleness check above compares against next time.
			if (!RMSStateCache<Byte[]>.Update("menu-item:image:" + info.Data.ID, response, info.Data.LastUpdate))
				return false;
			
			if (RMSCommunicator.IsLoggedIn)
				Log<Host>.Information("Menu item image is loaded", "Item: " + info.Data.Name + " (#" + info.Data.ID + ")");
			else
				Log<Client>.Information("Menu item image is loaded", "Item: " + info.Data.Name + " (#" + info.Data.ID + ")");

			RMSStateCache<DateTime>.Update("menu-item:image", RMSTime.UtcNow);

			return true;
		}
	}
}
