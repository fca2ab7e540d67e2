/*
 * Builds the bar screen's ticket list from the current ordered items on each data bind.
 * DoOnBindData first drops cached items that are pulled, served and at least two hours old, or
 * hidden and finished. It then adds newly eligible items for the staff's working areas and the
 * optional print group, groups them into tickets by creation second and table, and sorts the
 * tickets by creation time. Finally it tags each item with how many items share its menu item and
 * state, and gives tickets display numbers that stay with the same ticket key across binds.
 * Dic_Items, RemovedItem and the two number pools persist between binds, while adapter_Tickets is
 * rebuilt each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POS.Data;
using POS.Business;
using RMS.Data;
using RMS.Common;
using UnityEngine;


[Serializable]
public class Adapter_Bar : Adapter<Adapter_Bar> 
{
	/// <summary>
	/// Recomputed on every bind as the number of cancelled items across all tickets, starting from
	/// 0.
	/// </summary>
	public int cancelledItemCount = 0;
	public int lastCancelledItemCount = 0;
	/// <summary>
	/// IDs taken out of Dic_Items. This class only adds to the set, so a removed ordered item is
	/// skipped by later binds even if it still passes the item filter.
	/// </summary>
	HashSet<ulong> RemovedItem = new HashSet<ulong>();

	/// <summary>
	/// Set when a bind throws, so the next bind writes the lettered progress markers to the log.
	/// </summary>
	private bool debugThisTime = false;
	private bool rerunThisTime = false;
	/// <summary>
	/// Print group filter. Below zero, every eligible item is taken; otherwise only items whose
	/// menu item's printing group ID equals it are taken. OnReSet puts it back to -1.
	/// </summary>
	public long curPrintGroupID = -1;

	public List<Adapter_BarsTicket> adapter_Tickets = new List<Adapter_BarsTicket>();
	/// <summary>
	/// Bar items keyed by ordered item ID, kept across binds so the same item objects are reused
	/// when the tickets are rebuilt.
	/// </summary>
	public Dictionary<ulong, Adapter_BarsItem> Dic_Items = new Dictionary<ulong, Adapter_BarsItem>();

	[HideInInspector]
	public DateTime newestCreationTime = GlobalSettings.BeginOfTime;
	public DateTime lastNewestCreationTime = GlobalSettings.BeginOfTime;

	private HashSet<ulong> diaplayedItem = new HashSet<ulong>();

	protected override void OnBindData ()
	{
		try
		{
			// The flag is read and cleared before binding, so the trace covers one bind after a
			// failure unless another exception sets it again.
			bool debugThis = debugThisTime;
			debugThisTime = false;
			DoOnBindData(debugThis);
		}
		catch(Exception e)
		{
			LG.l(e);
			debugThisTime = true;
		}
	}

	protected void DoOnBindData (bool debugThis)
	{
		DateTime start = DateTime.Now;

		if (debugThis)
			LG.l("A ================================================================================================");
		
		/// Set Ef Items
		ulong[] toRemove = new ulong[0];
		// An item leaves the cache in three cases: it is pulled; it is served and was created at
		// least two hours ago; or it is hidden in either bState or waitBState and is finished. For
		// example, a served item created at 09:00 stays until 11:00.
		toRemove = Dic_Items.Values.Where (p => {
			OrderedItemSessionData its = OrderedItem.GetSessionData(p.OIID);

			if (its.FinalizedState.HasFlag(OrderedItemStates.Pulled) || 
				(its.FinalizedState.HasFlag(OrderedItemStates.Served) && (DateTime.Now - p.creationTime).TotalHours >= 2) ||
				((p.bState == BarState.Hidden || p.waitBState == BarState.Hidden) && its.FinalizedState.HasFlag(OrderedItemStates.Finished)))
				return true;
		
			return false;
		} ).Select(p=>p.OIID).ToArray();

		if (debugThis)
			LG.l("B ================================================================================================");
		
		// The IDs are collected into an array before this loop because removing from Dic_Items
		// while enumerating its values would throw.
		foreach (ulong id in toRemove)
		{
			RemovedItem.Add(id);
			if (Dic_Items.ContainsKey(id))
			{
				if (debugThis)
					LG.l(string.Format("REMOVE({0})", id));
				
				Dic_Items.Remove(id);
			}
		}

		if (debugThis)
			LG.l("C ================================================================================================");

		// Diagnostic only: logs each cached item that is already finished but was not removed
		// above, together with its bar states.
		if (MGUI.debugTxtExist)
		{
			foreach (Adapter_BarsItem item in Dic_Items.Values)
			{
				OrderedItemStates iss = OrderedItem.GetSessionData(item.OIID).FinalizedState;
				if (iss.HasFlag(OrderedItemStates.Finished))
					Debug.LogError(string.Format("item.Name {0} : {1} :: {2} -> {3}", item.Name, iss, item.bState, item.waitBState));
			}
		}

		if (debugThis)
			LG.l("D ================================================================================================");

		/// Set Question Items
		IEnumerable<ulong> workingAreaIds = (Staff.Current?.WorkingAreas?.Select(i=> i.ID)) ?? new ulong[0];
		HashSet<ulong> wA = new HashSet<ulong>(workingAreaIds);

		if (debugThis)
			LG.l("E ================================================================================================");
		
		OrderedItem[] items;
		OrderedItem.Populate(out items);
		// Eligible items belong to a processible order, start in one of the staff's working areas
		// and have a nonzero servable table ID. They are taken oldest first.
		items = items.Where(i=>
		{
			OrderedItemSessionData its = OrderedItem.GetSessionData(i.ID);

			return (i.Order?.IsProcessible == true) &&
				(wA.Count == 0 || wA.Contains(its.InitialWorkingAreaID)) &&
				its.LastServableTableID != 0;
		}).OrderBy(p=>p.CreationTime).ToArray();

		if (debugThis)
			LG.l("F ================================================================================================");

		foreach (OrderedItem o in items)
		{
			// Items already cached keep their existing adapter, and items removed earlier are not
			// added again.
			if (RemovedItem.Contains(o.ID) || Dic_Items.ContainsKey(o.ID))
				continue;

			// The printing group null check matters only when filtering; with no group filter, an
			// item without a printing group is still added.
			if (curPrintGroupID < 0)
				Dic_Items.Add(o.ID, new Adapter_BarsItem(o));
			else if(o.MenuItem?.PrintingGroup?.ID != null && (long)o.MenuItem.PrintingGroup.ID == curPrintGroupID)
				Dic_Items.Add(o.ID, new Adapter_BarsItem(o));
		}

		if (debugThis)
			LG.l("G ================================================================================================");

		adapter_Tickets.Clear();

		if (debugThis)
			LG.l("H ================================================================================================");
		
		// Only consecutive items with the same key share a ticket, so items are walked in
		// creation-time order.
		Adapter_BarsTicket prevTicket = null;
		DateTime now = DateTime.Now.Date;
		foreach (Adapter_BarsItem adapterItem in Dic_Items.Values.OrderBy(p => p.creationTime))
		{
			OrderedItemSessionData its = OrderedItem.GetSessionData(adapterItem.OIID);
			ulong tableID = its.LastServableTableID;
			// The key is the creation time in seconds from today's midnight plus the table. For
			// example, an item created at exactly 10:00:05 today for table 7 gives "36005_7", and
			// items from earlier days give negative seconds.
			string curKey = (adapterItem.creationTime - now).TotalSeconds + "_" + tableID;

			// A new ticket starts whenever the key changes, so only consecutive items with equal
			// keys end up in one ticket.
			if (prevTicket == null || prevTicket.key != curKey)
			{
				prevTicket = new Adapter_BarsTicket(adapterItem, curKey);
				adapter_Tickets.Add(prevTicket);
			}
			else if (prevTicket.key == curKey)
				prevTicket.adapter_Items.Add(adapterItem);
		}

		if (debugThis)
			LG.l("I ================================================================================================");
		
		this.cancelledItemCount = 0; 
		for (int i = 0; i < adapter_Tickets.Count; i++)
		{
			// FinalizeTicket runs before the ticket's bState and creationTime are read below.
			adapter_Tickets[i].FinalizeTicket();

			BarState t_State = adapter_Tickets[i].bState;
			if (t_State != BarState.Cancelled && t_State != BarState.Served)
			{
				if (adapter_Tickets[i].creationTime > newestCreationTime)
					newestCreationTime = adapter_Tickets[i].creationTime;
			}

			for (int j = 0; j < adapter_Tickets[i].adapter_Items.Count; j++)
				if (adapter_Tickets[i].adapter_Items[j].bState == BarState.Cancelled)
					this.cancelledItemCount++;
		}

		if (debugThis)
			LG.l("J ================================================================================================");
		
		// List.Sort is not stable, so tickets with equal creation times may change relative order
		// between binds.
		adapter_Tickets.Sort(CompareAdapterTicket);

		if (debugThis)
			LG.l("K ================================================================================================");
		
		FindSameItemsInTickets();

		if (debugThis)
			LG.l("L ================================================================================================");

		// Numbering runs after sorting, so new numbers are handed out in creation-time order.
		TicketsNumbering();

		if (debugThis)
			LG.l("M ================================================================================================");
	}

	public static bool IsOdd(int value)
	{
		return value % 2 != 0;
	}

	private static int CompareAdapterTicket(Adapter_BarsTicket l, Adapter_BarsTicket r)
	{
		if (l.creationTime > r.creationTime)
			return 1;
		if (l.creationTime < r.creationTime)
			return -1;
		return 0;
	}

	/// <summary>
	/// Counts the items across all tickets that share a menu item and bar state, and stores that
	/// count in each item's same field.
	/// </summary>
	private void FindSameItemsInTickets()
	{
		List<Adapter_BarsItem> allList = new List<Adapter_BarsItem>();

		for (int i = 0; i < adapter_Tickets.Count; i++)
			for (int j = 0; j < adapter_Tickets[i].adapter_Items.Count; j++)
				allList.Add(adapter_Tickets[i].adapter_Items[j]);
		
		Dictionary<string, List<Adapter_BarsItem>> keyValuesAdapter_Item = new Dictionary<string, List<Adapter_BarsItem>>();
		for (int i = 0; i < allList.Count; i++)
		{
			// The key is the menu item ID plus four flags for served, cancelled, hidden and
			// finished. For example, three cancelled items of menu item 42 give key "T420100" and
			// same = 3 for each; any other state gives all zeros.
			string curKeyValue = "T" + allList[i].MIID + ((allList[i].bState == BarState.Served)?("1"):("0")) + ((allList[i].bState == BarState.Cancelled)?("1"):("0")) + ((allList[i].bState == BarState.Hidden)?("1"):("0")) + ((allList[i].bState == BarState.Finished)?("1"):("0"));
			if (!keyValuesAdapter_Item.ContainsKey(curKeyValue))
				keyValuesAdapter_Item[curKeyValue] = new List<Adapter_BarsItem>();
			keyValuesAdapter_Item[curKeyValue].Add(allList[i]);
		}

		foreach (KeyValuePair<string, List<Adapter_BarsItem>> item in keyValuesAdapter_Item)
		{
			// plus always ends equal to the group's Count.
			int plus = 0;
			for (int i = 0; i < item.Value.Count; i++)
				plus ++;

			for (int i = 0; i < item.Value.Count; i++)
				item.Value[i].same = plus;
		}
	}

	/// <summary>
	/// Gives each ticket a display number that sticks to its key across binds. ticketNumbersUsed
	/// serves as the key-to-number map, and ticketNumbersAvail as a pool of freed numbers.
	/// </summary>
	private void TicketsNumbering()
	{
		// find missed numbers
		foreach (var item in adapter_Tickets)
		{
			// Tickets that already hold a number are left alone; only tickets at -1 are numbered.
			if (item.number != -1)
				continue;

			bool foundNumber = false;
			foreach (var tnumber in ticketNumbersUsed)
			{
				if (tnumber.key == item.key)
				{
					item.number = tnumber.number;
					foundNumber = true;
					break;
				}
			}

			if (!foundNumber)
			{
				// Freed numbers are reused oldest-freed first. The entry is re-keyed to this
				// ticket before it moves to the used list.
				if (ticketNumbersAvail.Count > 0)
				{
					ticketNumbersAvail[0].key = item.key;
					item.number = ticketNumbersAvail[0].number;
					ticketNumbersUsed.Add(ticketNumbersAvail[0]);
					ticketNumbersAvail.RemoveAt(0);
				}
				else
				{
					// With an empty pool, the smallest unused number from 1 is picked, searching
					// below twice the ticket count. For example, with used {1, 3} and 3 tickets it
					// checks 1 to 5 and takes 2. If all of them are taken, the ticket keeps -1.
					for (int numMin = 1, numMax = (adapter_Tickets.Count * 2) + 0; numMin < numMax; numMin++)
					{
						bool wasTheTicketInUsed = false;
						foreach (var tnumber in ticketNumbersUsed)
						{
							if (numMin == tnumber.number)
							{
								wasTheTicketInUsed = true;
								break;
							}
						}

						if (!wasTheTicketInUsed)
						{
							TicketNumber ticketNumber = new TicketNumber();
							item.number = ticketNumber.number = numMin;
							ticketNumber.key = item.key;
							ticketNumbersUsed.Add(ticketNumber);
							break;
						}
					}
				}
			}
		}

		{
			// Find removed numbers
			for (int i = ticketNumbersUsed.Count, j = 0; j < i; j++)
			{
				bool wasTheTicketInUsed = false;
				for (int k = 0; k < adapter_Tickets.Count; k++)
				{
					if (ticketNumbersUsed[j].number == adapter_Tickets[k].number)
					{
						wasTheTicketInUsed = true;
						break;
					}
				}

				// A used number that no current ticket shows goes back to the pool. j and i step
				// back because RemoveAt shifts the remaining entries left.
				if (!wasTheTicketInUsed)
				{
					ticketNumbersAvail.Add(ticketNumbersUsed[j]);
					ticketNumbersUsed.RemoveAt(j);
					j--;
					i--;
				}
			}
		}
	}

	#region GI state
	/// <summary>
	/// Both pools persist across binds; OnReSet does not touch them.
	/// </summary>
	public List<TicketNumber> ticketNumbersAvail = new List<TicketNumber>();
	public List<TicketNumber> ticketNumbersUsed = new List<TicketNumber>();

	protected override void OnReSet()
	{
		curPrintGroupID = -1;
	}
	#endregion
}
