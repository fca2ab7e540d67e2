/*
 * Draws a bar ticket's header and builds its item rows. OnOnDoLayout redraws the header, shows the
 * online marker, creates one child per visible item and then arranges them. UpdateVisual picks
 * colours, text and icon from the pending state, or the committed one when none is pending, and
 * then redraws every item row. TicketMouseUp works like the item click, but also steps back on a
 * non-left click. It sets the icon sprite and tween, and records the ticket's uiid in GO_Bar's
 * pending set.
 */
using System;
using UnityEngine;

[Serializable]
public class Layout_BarsTicket : Layout_Ticket
{
	public Vector2 pos;
	public bool highLighted = false;

	internal GO_BarsTicket go;
	public Sprite sprProcess;
	public Sprite sprServe;
	public Sprite sprHide;

	public UI2DSprite icon;
	public UI2DSprite iconMark;
	public UIPlayTween twPlayIcon;
	public UILabel lbName;
	public UILabel lbDetail;
	public Color[] lbColors;
	public Color[] bgColors;
	public GameObject markOnlineOrder;

	protected override void OnOnDoLayout()
	{
		UpdateVisual();
		markOnlineOrder.SetActive(go.adapter.isOnlineOrder);

		CreateCellObjects();
		ReArrange();
	}

	/// <summary>
	/// Skips rows whose quan is below 1, since CombineItems folded them into the first row of their
	/// group. Each row's adapter is set after Init.
	/// </summary>
	protected override void OnCreateCellObjects()
	{
		for (var i = 0; i < go.adapter.adapter_Items.Count; i++)
		{
			if (go.adapter.adapter_Items[i].quan < 1)
				continue;
			var newItem = NGUITools.AddChild(go.gameObject, itemPrefab).GetComponent<GO_BarsItem>();
			newItem.gameObject.SetActive(true);
			newItem.goTicket = go;
			newItem.Init();
			newItem.Adapter = newItem.adapter = go.adapter.adapter_Items[i];

			go_Items.Add(newItem);
		}
	}

	/// <summary>
	/// Names the ticket object with the same state prefix scheme used for item rows.
	/// </summary>
	protected override void OnReArrange()
	{
		switch (go.adapter.bState)
		{
			case BarState.Cancelled:
				go.gameObject.name = "x - " + go.adapter.Name;
				break;
			case BarState.Finished:
				go.gameObject.name = "F - " + go.adapter.Name;
				break;
			case BarState.Hidden:
				go.gameObject.name = "H - " + go.adapter.Name;
				break;
			case BarState.New:
				go.gameObject.name = "* - " + go.adapter.Name;
				break;
			case BarState.None:
				go.gameObject.name = "0 - " + go.adapter.Name;
				break;
			case BarState.Processed:
				go.gameObject.name = "P - " + go.adapter.Name;
				break;
			case BarState.Served:
				go.gameObject.name = "S - " + go.adapter.Name;
				break;
			case BarState.UnKnown:
				go.gameObject.name = "? - " + go.adapter.Name;
				break;
		}
	}

	public void UpdateVisual()
	{
		var waitBState = go.adapter.waitBState;
		if (waitBState == BarState.None)
			waitBState = go.adapter.bState;
		// The colour index adds 1 for a highlight, 2 for Served or 4 for Cancelled or Hidden, and
		// 6 for an online order, which is counted only when the other state part is 0. A
		// highlighted online New ticket uses lbColors[7], so lbColors needs eight entries and
		// bgColors six.
		var iHigh = highLighted ? 1 : 0;
		var iServed = waitBState == BarState.Served ? 2 : 0;
		iServed = (waitBState == BarState.Cancelled || waitBState == BarState.Hidden) ? 4 : iServed;
		var iOnlineOrder = iServed == 0 ? (go.adapter.isOnlineOrder ? 6 : 0) : 0;
		lbName.color = lbColors[iHigh + iServed + iOnlineOrder];
		lbDetail.color = MC.ColLighter(lbColors[iHigh + iServed + iOnlineOrder]);
		for (var i = 0; i < bgs.Count; i++)
		{
			bgs[i].color = bgColors[iHigh + iServed];
			bgs[i].spriteName = highLighted ? "PAD_Bill_Shadow" : "PAD_Bill";
		}

		// Online orders show only the age, while other tickets also show the staff name; the note
		// always follows on a new line.
		if (go.adapter.isOnlineOrder)
			lbDetail.text = "(" + go.adapter.timeText + ")";
		else
			lbDetail.text = string.Empty + go.adapter.staffName + " (" + go.adapter.timeText + ")";
		lbDetail.text += "\n" + go.adapter.note;

		var symbol = string.Empty;
		if (waitBState == BarState.Cancelled || waitBState == BarState.Hidden)
		{
			symbol = "[s]";
		}
		else if (waitBState == BarState.Processed)
		{
			symbol = "[process]";
		}
		else if (waitBState == BarState.Served)
		{
			symbol = "[done]";
		}
		else if (waitBState == BarState.UnKnown)
		{
			symbol = "???";
		}
		lbName.text = symbol + "[cc]# " + go.adapter.number + " [ff](" + go.adapter.Name.ToUpperInvariant() + ")";

		// Only Processed and Served show the icon; Hidden and the remaining states leave it as it
		// was.
		switch (waitBState)
		{
			case BarState.Cancelled:
				icon.gameObject.SetActive(false);
				break;
			case BarState.New:
				icon.gameObject.SetActive(false);
				break;
			case BarState.Processed:
				icon.sprite2D = sprProcess;
				iconMark.color = MC.mJalmezaOrange(1f);
				icon.gameObject.SetActive(true);
				break;
			case BarState.Served:
				icon.sprite2D = sprServe;
				iconMark.color = MC.Green;
				icon.gameObject.SetActive(true);
				break;
		}

		for (var i = 0; i < go_Items.Count; i++)
		{
			((Layout_BarsItem)go_Items[i].Layout).UpdateVisual();
		}
	}

	/// <summary>
	/// Does nothing unless the input mode is the default. Otherwise it passes the flag to every
	/// item row before the redraw.
	/// </summary>
	public void HighLight(bool doSelect)
	{
		if (SettingExe_BarInput.mode != default(BarInputMode))
			return;
		highLighted = doSelect;
		for (var i = 0; i < go_Items.Count; i++)
		{
			((Layout_BarsItem)go_Items[i].Layout).HighLight(highLighted);
		}
		UpdateVisual();
	}

	public void TicketMouseUp(bool isLeftMouse)
	{
		if (GO_Bar.IgnoreThisClick)
		{
			GO_Bar.IgnoreThisClick = false;
			return;
		}

		if (go.adapter.bState == BarState.Served)
		{
			iconMark.fillAmount = 1f;
			PlayTweenIcon(true);
			go.timeToSend = 0;
			return;
		}

		go.timeToSend = RealTime.time + 2f;

		var stat = (go.adapter.waitBState != BarState.None) ? go.adapter.waitBState : go.adapter.bState;
		// A left click advances the pending state as item rows do, and also swaps the icon sprite.
		if (isLeftMouse)
		{
			switch (stat)
			{
				case BarState.New:
					go.adapter.waitBState = BarState.Processed;
					icon.sprite2D = sprProcess;
					iconMark.color = MC.mJalmezaOrange(1f);
					break;
				case BarState.Processed:
					go.adapter.waitBState = BarState.Served;
					icon.sprite2D = sprServe;
					iconMark.color = MC.Green;
					break;
				case BarState.Cancelled:
					go.adapter.waitBState = BarState.Hidden;
					icon.sprite2D = sprHide;
					iconMark.color = MC.ColLighter (Color.red);
					break;
				case BarState.Served:
					if (SettingExe_BarInput.mode == BarInputMode.Mouse)
						break;
					go.adapter.waitBState = go.adapter.bState;
					go.timeToSend = 0;
					HighLight(false);
					break;
				case BarState.Hidden:
					if (SettingExe_BarInput.mode == BarInputMode.Mouse)
						break;
					go.adapter.waitBState = go.adapter.bState;
					go.timeToSend = 0;
					HighLight(false);
					break;
			}
			PlayTweenIcon(true);
		}
		else
		{
			// Any other click steps back. Pending Served goes to Processed and keeps the countdown
			// running. Pending Processed stops the countdown, and goes back to New unless
			// Processed is already committed. Pending Hidden goes back to Cancelled and stops the
			// countdown.
			switch (stat)
			{
				case BarState.Served:
					go.adapter.waitBState = BarState.Processed;

					icon.sprite2D = sprProcess;
					iconMark.color = MC.mJalmezaOrange(1f);
					PlayTweenIcon(true);
					break;
				case BarState.Processed:
					if (go.adapter.bState == BarState.Processed)
					{
						iconMark.fillAmount = 1f;
						PlayTweenIcon(true);
						go.timeToSend = 0;
					}
					else
					{
						go.adapter.waitBState = BarState.New;

						PlayTweenIcon(false);
						go.timeToSend = 0;
					}
					break;
				case BarState.Hidden:
					go.adapter.waitBState = BarState.Cancelled;
					PlayTweenIcon(false);

					go.timeToSend = 0;
					break;
			}
		}

		// A pending state equal to the committed one cancels the send; otherwise, in Mouse mode, a
		// pending Served calls HighLightTicket(1) on the bar.
		if (go.adapter.bState == go.adapter.waitBState)
		{
			iconMark.fillAmount = 1f;
			PlayTweenIcon(true);
			go.timeToSend = 0;
		}
		else if (SettingExe_BarInput.mode == BarInputMode.Mouse && go.adapter.waitBState == BarState.Served)
		{
			GO_Bar.s.HighLightTicket(1);
		}

		if (go.adapter.bState != go.adapter.waitBState)
		{
			GO_Bar.AddPending(go.adapter.uiid);
		}
		else
		{
			GO_Bar.RemovePending(go.adapter.uiid);
		}

		UpdateVisual();
	}

	void PlayTweenIcon(bool play)
	{
		twPlayIcon.Play(play);
	}
}
