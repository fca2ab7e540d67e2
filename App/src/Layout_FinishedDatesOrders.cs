/*
 * Fills and labels the fixed grid of the finished-orders screen. Each layout pass binds every cell
 * to the matching child adapter of the screen's adapter and lays it out. UpdateVisual then sets
 * the title, the page label and the paging buttons from the adapter's offset and total and the end
 * position recorded during binding.
 */
using System;
using UnityEngine;
using POS.Business;
using RMS.Common;

[Serializable]
public class Layout_FinishedDatesOrders : LayoutGridFixed 
{
	internal GO_FinishedDatesOrders go;

	public int lastBoundAdapterDA = 0;
	public int lastBoundAdapterFO = 0;
	public UILabel lbView;
	public UILabel lbPage;
	public UISprite bgDA;
	public UISprite bgFO;
	public GameObject buttPrev;
	public GameObject buttNext;

	protected override void OnOnDoLayout ()
	{
		CreateCellObjects();
		ReArrange();
		UpdateVisual();
	}

	protected override void OnCreateCellObjects()
	{
		for (int i = 0; i < Cells.Count; i++)
		{
			Cells[i].Init();
			// Cells beyond the child adapter count are still initialised and laid out but keep
			// their previous adapter.
			if (i < go.adapter.curChildAdapters.Count)
				Cells[i].Adapter = ((GO_FinishedDatesOrdersCell)Cells[i]).adapter = go.adapter.curChildAdapters[i];
			Cells[i].Layout = ((GO_FinishedDatesOrdersCell)Cells[i]).layoutC;
			Cells[i].Layout.GO = ((GO_FinishedDatesOrdersCell)Cells[i]).layoutC.go = (GO_FinishedDatesOrdersCell)Cells[i];
			Cells[i].LayOuting();
		}
	}

	protected override void OnReArrange()
	{
	}

	public void UpdateVisual()
	{
		int offset = 0;
		int total = 0;
	
		if (MGUI.UIState == GUIState.ViewFODates)
		{
			// The label is one-based: offsetDA 6, lastBoundAdapterDA 10 and 10 days read as 7 to
			// 10 of 10, with Next hidden because the end equals the total.
			offset = go.adapter.offsetDA + 1;
			total = go.adapter.totalDA;

			lbView.text = Localization.Get("fo-lb-VwName");
			lbPage.text = offset + " [arrow] " + lastBoundAdapterDA + " [c][bbbbbb]/ " + total;

			if (lastBoundAdapterDA == total)
				buttNext.SetActive(false);
			else
				buttNext.SetActive(true);

			// When the first page already reaches the total, everything fits on one page and the
			// page label is hidden.
			if (offset <= 1 && lastBoundAdapterDA == total)
			{
				lbPage.gameObject.SetActive(false);
				MT.VecPos(lbView.transform, 2, 320);
			}
			else
			{
				lbPage.gameObject.SetActive(true);
				MT.VecPos(lbView.transform, 2, 360);
			}		
		}
		else if (MGUI.UIState == GUIState.ViewFO)
		{
			offset = go.adapter.offsetFO + 1;
			total = go.adapter.totalFO;
			// In the order view bgDA takes bgFO's colour; DoHideFO sets it back to white.
			bgDA.color = bgFO.color;

			lbView.text = MT.LocalizedDayOfWeek(((DateTime)go.chosenDACell.adapter.daData).DayOfWeek) + "[c][999999] " + ((DateTime)go.chosenDACell.adapter.daData).ToString("dd/MM");
			lbPage.text = offset + " [arrow] " + lastBoundAdapterFO + " [c][bbbbbb]/ " + total;

			if (lastBoundAdapterFO == total)
				buttNext.SetActive(false);
			else
				buttNext.SetActive(true);

			if (offset <= 1 && lastBoundAdapterFO == total)
			{
				lbPage.gameObject.SetActive(false);
				MT.VecPos(lbView.transform, 2, 320);
			}
			else
			{
				lbPage.gameObject.SetActive(true);
				MT.VecPos(lbView.transform, 2, 360);
			}	
		}

		if (offset <= 1)
			buttPrev.SetActive(false);
		else
			buttPrev.SetActive(true);

		// With no data, both buttons are hidden and the page label shows the noData text,
		// overriding the settings above.
		if (total == 0)
		{
			buttNext.SetActive(false);
			buttPrev.SetActive(false);
			lbPage.gameObject.SetActive(true);
			lbPage.text = Localization.Get("noData");
		}

		// bgFO stays visible only while a page flip is running.
		if (!go.flipping)
			bgFO.gameObject.SetActive(false);
		bgDA.gameObject.SetActive(true);
	}
}
