/*
 * Draws one row of a bar ticket and turns clicks on it into a pending state change. UpdateVisual
 * sets the text, height, object name and colours from the item's adapter, using the ticket's state
 * when the item has none. ItemMouseUp advances the pending state one step, starts the two-second
 * countdown on go, and records or clears the item's uiid in GO_Bar's pending set. HighLight only
 * stores a flag, so a later UpdateVisual call is needed to redraw.
 */
using System;
using UnityEngine;
using RMS.Data;

[Serializable]
public class Layout_BarsItem : LayoutCell
{
	public Vector2 pos;
	public bool highLighted = false;

	internal GO_BarsItem go;
	public UILabel lbName;
	public UILabel lbDetail;
	public UI2DSprite iconMark;
	public UIWidget bg;
	public Color[] lbColors;
	public Color[] lbDetailColors;
	public Color[] bgColors;

	public bool _PRINT;

	protected override void OnOnDoLayout()
	{
		UpdateVisual();
	}

	/// <summary>
	/// Prefixes the name with NGUI markup tags chosen by state; New, Finished, Hidden and None add
	/// nothing.
	/// </summary>
	void UpdateLabel(BarState gBarState)
	{
		var symbol = string.Empty;
		if (gBarState == BarState.Cancelled)
		{
			symbol = "[s]";
		}
		else if (gBarState == BarState.Processed)
		{
			symbol = "[process][i]";
		}
		else if (gBarState == BarState.Served)
		{
			symbol = "[done][sup]";
		}
		else if (gBarState == BarState.UnKnown)
		{
			symbol = "???";
		}
		lbName.text = symbol + go.adapter.Name;
	}

	public void UpdateVisual()
	{
		if (_PRINT)
		{
			Debug.Log("UpdateVisual");
		}

		go.gameObject.SetActive(true);

		// The height is reset on every call; only the note branch below grows the background.
		bg.height = 54;

		if (go.adapter.bState == BarState.Served)
		{
			pos.y += 10f;
			lbDetail.gameObject.SetActive(false);

			// Served and Cancelled rows size from their active widgets only.
			var bound = NGUIMath.CalculateRelativeWidgetBounds(go.transform, false);
			Size.y = bound.size.y;
		}
		else if (go.adapter.bState == BarState.Cancelled)
		{
			lbDetail.gameObject.SetActive(true);
			// Shows quan over same, for example "3/5", wrapped in colour tags that differ when the
			// row is highlighted.
			lbDetail.text = (highLighted ? "[c][ffffff]" : "[c][ff7c02]") + go.adapter.quan + "[-][/c]" + (highLighted ? "[sub][5e5e5e]" : "[sub][dd]") + "/" + go.adapter.same + (highLighted ? "" : "[ff]");

			var bound = NGUIMath.CalculateRelativeWidgetBounds(go.transform, false);
			Size.y = bound.size.y;
		}
		else
		{
			lbDetail.gameObject.SetActive(true);
			var note = go.adapter.GetNote();
			var text4NGUI = (highLighted ? "[c][ffffff]" : "[c][ff7c02]") + go.adapter.quan + "[-][/c]" + (highLighted ? "[sub][5e5e5e]" : "[sub][dd]") + "/" + go.adapter.same + (highLighted ? "" : "[ff]") + "\n" + note;
			lbDetail.text = text4NGUI;

			// This branch also counts inactive widgets and adds padding: bounds of 80 give Size.y
			// 90 and a background height of 95.
			var bound = NGUIMath.CalculateRelativeWidgetBounds(go.transform, true);
			Size.y = bound.size.y + 10f;
			bg.height = (int)Size.y + 5;
		}

		// The state prefix in the object name makes a row's state visible in the scene hierarchy.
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

		// Colours are chosen by state and highlight: 0 or 1 for highlight plus 2 for Served. Each
		// colour array needs at least four entries; a highlighted served row uses index 3.
		var iHigh = highLighted ? 1 : 0;
		var waitBState = go.adapter.waitBState;
		if (waitBState == BarState.None)
			waitBState = go.adapter.bState;
		// If the item's state is still the enum default, the ticket's pending or committed state
		// is used instead.
		if (waitBState == default(BarState))
			waitBState = go.goTicket.adapter.waitBState != BarState.None ? go.goTicket.adapter.waitBState : go.goTicket.adapter.bState;
		UpdateLabel(waitBState);
		var iServed = waitBState == BarState.Served ? 2 : 0;

		lbName.color = lbColors[iHigh + iServed];
		lbDetail.color = lbDetailColors[iHigh + iServed];
		bg.color = bgColors[iHigh + iServed];
	}

	public void HighLight(bool doSelect)
	{
		highLighted = doSelect;
	}

	/// <summary>
	/// A click flagged by IgnoreThisClick is used up and skipped. A committed Served row cannot
	/// change. Otherwise each click restarts the two-second countdown and moves the pending state
	/// one step: New to Processed, Processed to Served, Cancelled to Hidden. Two clicks on a New
	/// row within two seconds leave Served pending.
	/// </summary>
	public void ItemMouseUp(bool isLeftMouse)
	{
		if (GO_Bar.IgnoreThisClick)
		{
			GO_Bar.IgnoreThisClick = false;
			return;
		}

		if (go.adapter.bState == BarState.Served)
		{
			iconMark.fillAmount = 1f;
			go.timeToSend = 0;
			return;
		}

		go.timeToSend = RealTime.time + 2f;

		var stat = (go.adapter.waitBState != BarState.None) ? go.adapter.waitBState : go.adapter.bState;
		switch (stat)
		{
			case BarState.New:
				go.adapter.waitBState = BarState.Processed;
				iconMark.color = MC.mJalmezaOrange(1f);
				break;
			case BarState.Processed:
				go.adapter.waitBState = BarState.Served;
				iconMark.color = MC.Green;
				break;
			case BarState.Cancelled:
				go.adapter.waitBState = BarState.Hidden;
            iconMark.color = MC.ColLighter (Color.red);
				break;
			case BarState.Served:
				// Outside Mouse mode, clicking again on a pending Served or Hidden row drops the
				// change and stops the countdown.
				if (SettingExe_BarInput.mode == BarInputMode.Mouse)
					break;
				go.adapter.waitBState = go.adapter.bState;
				go.timeToSend = 0;
            HighLight (false);
				break;
			case BarState.Hidden:
				if (SettingExe_BarInput.mode == BarInputMode.Mouse)
					break;
				go.adapter.waitBState = go.adapter.bState;
				go.timeToSend = 0;
				HighLight(false);
				break;
		}

		// When the pending state matches the committed one there is nothing to send, so the mark
		// is filled and the countdown stopped.
		if (go.adapter.bState == go.adapter.waitBState)
		{
			iconMark.fillAmount = 1f;
			go.timeToSend = 0;
		}
		else if (SettingExe_BarInput.mode == BarInputMode.Mouse && go.adapter.waitBState == BarState.Served)
		{
			GO_Bar.s.HighLightTicket(1);
		}

		// The item stays in the pending set only while its pending and committed states differ.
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
}
