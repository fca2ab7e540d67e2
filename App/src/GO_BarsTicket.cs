/*
 * Drives one bar ticket. GO_BarsTicket runs a two-second countdown after a click, then commits the
 * ticket's pending state. Adapter_BarsTicket holds the ticket's items, header text and states.
 * FinalizeTicket refreshes each item's state from session data, merges identical rows, picks the
 * ticket state and fills the header fields. The layout, the per-frame Update and RegisterUpdate
 * all share timeToSend: zero means idle, and any other value is the RealTime at which Update
 * commits. The adapter's uiid is the key used with GO_Bar's pending set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RMS.Data;
using UnityEngine;
using POS.Business;

public class GO_BarsTicket : GraphicalObject
{
	public Adapter_BarsTicket adapter;
	public Layout_BarsTicket layoutT;

	public float timeToSend;

	/// <summary>
	/// Links the adapter and the layout back to this object; RegisterUpdate and the layout both
	/// reach the ticket through go.
	/// </summary>
	protected override void OnInit()
	{
		adapter.GO = adapter.go = this;
		this.Layout = layoutT;
		layoutT.GO = layoutT.go = this;
	}

	/// <summary>
	/// Destroys each entry in go_Items before this ticket's own game object.
	/// </summary>
	protected override void OnDestruct()
	{
		for (var i = 0; i < layoutT.go_Items.Count; i++)
		{
			UnityEngine.Object.Destroy(layoutT.go_Items[i]);
		}
		UnityEngine.Object.Destroy(gameObject);
	}

	void Update()
	{
		if (timeToSend == 0)
		{
			if (layoutT.iconMark.fillAmount < 1f)
				layoutT.iconMark.fillAmount = 1f;
			return;
		}

		// Fills the mark over the two-second window. With timeToSend 12 and the time at 11, fill
		// is 1 - 1/2 = 0.5, and it reaches 1 at 12.
		layoutT.iconMark.fillAmount = 1f - (timeToSend - RealTime.time) / 2f;
		if (RealTime.time > timeToSend)
		{
			// RegisterUpdate reads go.layoutT and go.timeToSend, so the back link is set again
			// just before the commit.
			adapter.GO = adapter.go = this;
			adapter.RegisterUpdate();
		}
	}

	/// <summary>
	/// With the input mode at its default, the click goes to CheckInput. In Mouse mode it is
	/// ignored here, and right or middle button releases are dropped. Otherwise it is handled as a
	/// left click.
	/// </summary>
	public void OnBeClicked()
	{
		if (SettingExe_BarInput.mode == default(BarInputMode))
		{
			GO_Bar.s.settingExeBarInput.CheckInput();
		}
		else
		{
			if (SettingExe_BarInput.mode == BarInputMode.Mouse)
				return;

			if (Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
				return;

			if (adapter.bState != BarState.Served)
			{
				// Finds this ticket's position by key; if two tickets share a key, the last match
				// sets hiliIndex.
				for (var i = 0; i < GO_Bar.s.layoutTG.go_Tickets.Count; i++)
				{
					var data = (GO_Bar.s.layoutTG.go_Tickets[i].Adapter as Adapter_BarsTicket);
					if (data.key == adapter.key)
					{
						GO_Bar.s.hiliIndex = i;
					}
				}
			}
			layoutT.HighLight(true);
			layoutT.TicketMouseUp(true);
		}
	}
}

[Serializable]
public class Adapter_BarsTicket : Adapter
{
	internal GO_BarsTicket go;
	/// <summary>
	/// Ticks since BeginOfTime joined to the table ID, with no separator; 500 ticks and table 12
	/// give "50012".
	/// </summary>
	internal string key;

	/// <summary>
	/// Every item of the ticket, merged copies included; only rows with quan at least 1 get a cell.
	/// </summary>
	public List<Adapter_BarsItem> adapter_Items = new List<Adapter_BarsItem>();
	public int number = 0;
	public string note;
	public string staffName;
	public string timeText;
	public BarState bState;
	public DateTime creationTime = RMS.Common.GlobalSettings.BeginOfTime;
	public DateTime lastUpDateTime;
	public bool isOnlineOrder;
	public string uiid;

	public int itemNew;
	public int itemCancelled;
	public int itemProcessed;
	public int itemServed;
	public int itemUnKnown;
	public int itemFinished;
	public BarState waitBState = BarState.None;

	public Adapter_BarsTicket()
	{
		uiid = Guid.NewGuid().ToString();
	}

	/// <summary>
	/// Builds a one-item ticket from an ordered item; number -1 stays until something else assigns
	/// a number.
	/// </summary>
	public Adapter_BarsTicket(OrderedItem orderedItem) : this()
	{
		number = -1;
		adapter_Items.Add(new Adapter_BarsItem(orderedItem));

		var derterData = OrderedItem.GetSessionData(orderedItem.ID);
		key = (orderedItem.CreationTime - RMS.Common.GlobalSettings.BeginOfTime).Ticks + "" + derterData.LastServableTableID;

		creationTime = orderedItem.CreationTime;
		lastUpDateTime = orderedItem.LastUpdate;
	}

	public Adapter_BarsTicket(Adapter_BarsItem adapterItem, string gKey) : this()
	{
		number = -1;
		adapter_Items.Add(adapterItem);
		key = gKey;

		creationTime = adapterItem.creationTime;
	}

	public void AddItem(OrderedItem orderedItem)
	{
		adapter_Items.Add(new Adapter_BarsItem(orderedItem));
	}

	/// <summary>
	/// Counts items per state, with per-item flag order Cancelled, Finished, Served, Processed. The
	/// ticket then takes the first state found in the order Finished, New, Processed, Served,
	/// UnKnown. One Served item and one New item give New. A ticket with only cancelled items, or
	/// with no items, gives Cancelled.
	/// </summary>
	public BarState FindBarState()
	{
		itemNew = itemCancelled = itemProcessed = itemServed = itemUnKnown = itemFinished = 0;

		for (var i = 0; i < adapter_Items.Count; i++)
		{
			var flags = OrderedItem.GetSessionData(adapter_Items[i].OIID).FinalizedState;
			if (flags.HasFlag(RMS.Data.OrderedItemStates.Cancelled))
			{
				adapter_Items[i].bState = BarState.Cancelled;
				itemCancelled++;
			}
			else if (flags.HasFlag(RMS.Data.OrderedItemStates.Finished))
			{
				adapter_Items[i].bState = BarState.Finished;
				itemFinished++;
			}
			else if (flags.HasFlag(RMS.Data.OrderedItemStates.Served))
			{
				adapter_Items[i].bState = BarState.Served;
				itemServed++;
			}
			else if (flags.HasFlag(RMS.Data.OrderedItemStates.Processed))
			{
				adapter_Items[i].bState = BarState.Processed;
				itemProcessed++;
			}
        else
        {
            itemNew++;
        }
		}

		if (itemFinished > 0)
		{
			bState = BarState.Finished;
		}
		else if (itemNew > 0)
		{
			bState = BarState.New;
		}
		else if (itemProcessed > 0)
		{
			bState = BarState.Processed;
		}
		else if (itemServed > 0)
		{
			bState = BarState.Served;
		}
		else if (itemUnKnown > 0)
		{
			bState = BarState.UnKnown;
		}
		else
		{
			bState = BarState.Cancelled;
		}
		return bState;
	}

	/// <summary>
	/// Order matters: FinalizeItem must set each bState before CombineItems groups by it. The
	/// header values come from the first item's session data.
	/// </summary>
	public void FinalizeTicket()
	{
		for (var i = 0; i < adapter_Items.Count; i++)
		{
			adapter_Items[i].FinalizeItem();
		}

		CombineItems();
		FindBarState();

		if (adapter_Items.Count > 0)
		{
			var data = OrderedItem.GetSessionData(adapter_Items.FirstOrDefault().OIID);
			var lastOrder = data.LastServableOrder;
			if (lastOrder != null)
			{
				var lastTable = data.LastServableTable;

				// Without a table record, the name falls back to "#" plus the table ID, for
				// example "#12".
				Name = lastTable != null ? lastTable.Name : "#" + data.LastServableTableID;
				isOnlineOrder = lastTable != null && lastTable.IsOnline;
				note = lastOrder.NoteText;

				if (isOnlineOrder)
				{
					// Online notes with at least four lines keep the first three and wrap the
					// fourth as a distance: "A\nB\nC\n3.2" becomes "A\nB\nC\n(3.2km)". Shorter
					// notes are shown whole.
					var splits = (lastOrder.NoteText ?? "").Split('\n');
					if (splits.Length >= 4)
						note = splits[0] + "\n" + splits[1] + "\n" + splits[2] + "\n(" + splits[3] + "km)";
				}

				var lastStaff = lastOrder.LastStaff;
				staffName = lastStaff != null ? lastStaff.Name : "???";
			}
		}

		// Up to 1 minute shows just-now text. Under 60 minutes shows rounded minutes, so 45.6
		// gives 46. Between 60 and 120 minutes shows one hour. Over 120 minutes shows rounded
		// hours, so 200 minutes gives 3. At exactly 60 or 120 minutes no branch matches and
		// timeText keeps its earlier value.
		var spanRange = DateTime.Now - MT.CorrectTime(creationTime);
		if (spanRange.TotalMinutes <= 1)
			timeText = Localization.Get("str-JustNow");
		else if (spanRange.TotalMinutes < 60)
			timeText = Mathf.RoundToInt((float)spanRange.TotalMinutes) + Localization.Get("str-MinutesAgo");
		else if (spanRange.TotalMinutes > 60 && spanRange.TotalMinutes < 120)
			timeText = Localization.Get("str-1HourAgo");
		else if (spanRange.TotalMinutes > 120)
			timeText = Mathf.RoundToInt((float)spanRange.TotalHours) + Localization.Get("str-HoursAgo");
	}

	/// <summary>
	/// Groups rows by menu item, note and state. The first row of each group gets the count and the
	/// rest get 0. Three identical drinks with the same note and state become one row with quan 3.
	/// </summary>
	void CombineItems()
	{
		var combined = new Dictionary<string, List<Adapter_BarsItem>>();
		for (var i = 0; i < adapter_Items.Count; i++)
		{
			var item = adapter_Items[i];
			item.quan = 0;
			var key = item.MIID + "_" + item.GetNote() + "_" + item.bState;
			if (!combined.ContainsKey(key))
				combined[key] = new List<Adapter_BarsItem>();
			combined[key].Add(item);
		}

		foreach (var kv in combined)
		{
			kv.Value[0].quan = kv.Value.Count;
			for (int i = 1; i < kv.Value.Count; i++)
			{
				kv.Value[i].quan = 0;
			}
		}
	}

	/// <summary>
	/// Commits the ticket's pending or committed state. For Processed or Served, every item not
	/// Cancelled or Finished is marked through the async calls. For Hidden, the pending Hidden is
	/// copied to each item. In every case the ticket then takes gStat as bState and clears its own
	/// pending state.
	/// </summary>
	public void RegisterUpdate()
	{
		GO_Bar.RemovePending(go.adapter.uiid);

		var gStat = (waitBState != BarState.None) ? waitBState : bState;
		if (gStat == BarState.Processed || gStat == BarState.Served)
		{
			var items = adapter_Items.Where(p =>
			{
				var data = OrderedItem.GetSessionData(p.OIID).FinalizedState;
				return !data.HasFlag(RMS.Data.OrderedItemStates.Cancelled) && !data.HasFlag(RMS.Data.OrderedItemStates.Finished);
			}).Select(p => OrderedItem.Get(p.OIID)).ToList();

			if (gStat == BarState.Processed)
			{
				OrderedItem.MarkAsProcessingASync(items.ToArray());
			}
			else if (gStat == BarState.Served)
			{
				OrderedItem.MarkAsServedASync(items.ToArray());
			}
		}
		else if (gStat == BarState.Hidden)
		{
			bState = gStat;
			waitBState = BarState.Hidden;
			foreach (var item in adapter_Items)
			{
				item.waitBState = BarState.Hidden;
			}
			if (POS.UI.UIOperator.IsUpdatable(POS.UI.UIViews.KitchenBarWindow))
				GO_Bar.DataUpdated();
		}

		bState = gStat;
		waitBState = BarState.None;

		go.layoutT.HighLight(false);
		go.layoutT.UpdateVisual();

		go.timeToSend = 0;
	}
}
