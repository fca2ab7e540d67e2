/*
 * Handles a late synchronization request. The request's instruction packages go to the
 * synchronizer's late queue. The reply pairs that outcome with the configuration's last update
 * time and the last-modified UTC timestamp of each synchronized entity type.
 */
using RMS.Data;
using Shark;
using Shark.Net;
using POS.Business;
using POS.Data.Synchronization;

namespace POS.Net
{
	public class HostLateSynchronizeHandler : POSPublicLanServiceHandler<SyncRequest, SyncResult>
	{
		#region implemented abstract members of GeneralServiceHandler

		protected override SyncResult Process(Connection connection, SyncRequest data)
		{
			// No request data, or a host that has not started, yields null instead of a result,
			// and nothing is queued.
			if(!Host.Started || data == null) return null;
			
			// The arguments are positional: twelve entity timestamps follow the queue result and
			// configuration time, so their order must match the SyncResult constructor's
			// parameters.
			return new SyncResult(Synchronizer.LateQueue(data.InstructionPackages), Configuration.LastUpdate, 
			                      SynchronizedEntity<FeeData>.LastDataModifiedUtc,
			                      SynchronizedEntity<CurrencyData>.LastDataModifiedUtc,
			                      SynchronizedEntity<StaffData>.LastDataModifiedUtc,
			                      SynchronizedEntity<TableData>.LastDataModifiedUtc,
			                      SynchronizedEntity<TableGroupData>.LastDataModifiedUtc,
			                      SynchronizedEntity<OrderData>.LastDataModifiedUtc,
			                      SynchronizedEntity<OrderedItemData>.LastDataModifiedUtc,
			                      SynchronizedEntity<MenuItemData>.LastDataModifiedUtc,
			                      SynchronizedEntity<MenuGroupData>.LastDataModifiedUtc,
			                      SynchronizedEntity<NoteData>.LastDataModifiedUtc,
			                      SynchronizedEntity<PrinterData>.LastDataModifiedUtc,
			                      SynchronizedEntity<PrintingGroupData>.LastDataModifiedUtc
			                     );
		}

		#endregion
	}
}
