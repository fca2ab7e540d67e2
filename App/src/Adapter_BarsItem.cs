/*
 * Represents one ordered item on a bar ticket, copying its menu item ID, item ID, name and
 * creation time when built. It keeps two states: bState, the committed one, and waitBState, a
 * pending choice that stays None until a click sets one. FinalizeItem sets bState from the item's
 * session flags. RegisterUpdate commits the pending state, or the committed one, for every
 * matching row in the owning ticket, then resets the item's visuals and clears the countdown on
 * go.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using POS.Business;

[Serializable]
public class Adapter_BarsItem : Adapter
{
	public ulong MIID;
	public ulong OIID;
	public int same;
	public int quan;

	internal GO_BarsItem go;
	public BarState bState;
	public BarState waitBState = BarState.None;
	public DateTime creationTime;
	public string uiid;

	public Adapter_BarsItem(OrderedItem gOrderedItem)
	{
		// A fresh uiid gives each adapter its own key in the GO_Bar pending set, even when two
		// adapters share an OIID.
		uiid = Guid.NewGuid().ToString();
		MIID = gOrderedItem.MenuItemID;
		OIID = gOrderedItem.ID;
		Name = gOrderedItem.Name;
		creationTime = gOrderedItem.CreationTime;
	}

	/// <summary>
	/// Flags are checked in a fixed order, so an item flagged both Served and Cancelled becomes
	/// Cancelled. An item carrying none of the four flags becomes New.
	/// </summary>
	public void FinalizeItem()
	{
		var flags = OrderedItem.GetSessionData(OIID).FinalizedState;
		if (flags.HasFlag(RMS.Data.OrderedItemStates.Cancelled))
		{
			bState = BarState.Cancelled;
		}
		else if (flags.HasFlag(RMS.Data.OrderedItemStates.Finished))
		{
			bState = BarState.Finished;
		}
		else if (flags.HasFlag(RMS.Data.OrderedItemStates.Served))
		{
			bState = BarState.Served;
		}
		else if (flags.HasFlag(RMS.Data.OrderedItemStates.Processed))
		{
			bState = BarState.Processed;
		}
		else
		{
			bState = BarState.New;
		}
	}

	/// <summary>
	/// Takes this item out of the pending set, then gathers every row of the owning ticket, this
	/// one included, that shares MIID and same and is neither Cancelled nor Finished. One merged
	/// row therefore commits all of its copies together.
	/// </summary>
	public void RegisterUpdate()
	{
		GO_Bar.RemovePending(uiid);

		var adaptItems = go.goTicket.adapter.adapter_Items;
		var items = new List<OrderedItem>();
		for (var i = 0; i < adaptItems.Count; i++)
		{
			var data = OrderedItem.GetSessionData(adaptItems[i].OIID);
			bool valid = !data.FinalizedState.HasFlag(RMS.Data.OrderedItemStates.Cancelled) && !data.FinalizedState.HasFlag(RMS.Data.OrderedItemStates.Finished);
			if (adaptItems[i].MIID == MIID && adaptItems[i].same == same && valid)
			{
				items.Add(OrderedItem.Get(adaptItems[i].OIID));
			}
		}

		// A pending state wins over the committed one. Processed and Served go to the async mark
		// calls and count as committed at once. Hidden stays as both states and refreshes the bar
		// view only when that window can be updated. New or Cancelled leave both states as they
		// are.
		var gStat = (waitBState != BarState.None) ? waitBState : bState;
		if (gStat == BarState.Processed || gStat == BarState.Served)
		{
			if (gStat == BarState.Processed)
			{
				OrderedItem.MarkAsProcessingASync(items.ToArray());
			}
			else if (gStat == BarState.Served)
			{
				OrderedItem.MarkAsServedASync(items.ToArray());
			}
			bState = gStat;
			waitBState = BarState.None;
		}
		else if (gStat == BarState.Hidden)
		{
			bState = gStat;
			waitBState = BarState.Hidden;
			if (POS.UI.UIOperator.IsUpdatable(POS.UI.UIViews.KitchenBarWindow))
				GO_Bar.DataUpdated();
		}

		go.layoutC.HighLight(false);
		go.layoutC.UpdateVisual();

		// Zero means no commit is waiting.
		go.timeToSend = 0;
	}

	public string GetNote()
	{
		var note = OrderedItem.GetSessionData(OIID).NoteText;
		return note;
	}
}
