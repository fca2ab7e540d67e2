/*
 * Fills the cells of the paged finished-orders screen from FinishedOrder data. The first bind
 * creates one child adapter per grid cell. Each bind then fills them, depending on MGUI.UIState,
 * either with days starting at offsetDA or with the chosen day's orders starting at offsetFO. It
 * also records on the layout the one-past-last position shown, which the layout uses for the page
 * label and the Next button.
 */
using System;
using System.Collections.Generic;
using POS.Business;
using UnityEngine;
using RMS.Common;

[Serializable]
public class Adapter_FinishedDatesOrders : Adapter
{
	internal GO_FinishedDatesOrders go;

	public int offsetDA = 0;
	public int offsetFO = 0;
	public int totalDA = 0;
	public int totalFO = 0;

	public List<Adapter_FinishedDatesOrdersCell> curChildAdapters = new List<Adapter_FinishedDatesOrdersCell>();

	protected override void OnBindData()
	{
		// Cells are created only when the list is empty; OnReSet clears it so that a changed grid
		// size rebuilds them.
		if (curChildAdapters.Count == 0)
			for (int i = 0; i < go.layoutGF.SplitCount.x * go.layoutGF.SplitCount.y; i++)
				curChildAdapters.Add(new Adapter_FinishedDatesOrdersCell());

		if (MGUI.UIState == GUIState.ViewFODates)
		{
			go.layoutGF.lastBoundAdapterDA = 0;
			DateTime[] days = FinishedOrder.AllDays;
			totalDA = days.Length;
			for (int i = 0; i < curChildAdapters.Count; i++)
			{
				if (offsetDA + i < days.Length)
				{
					curChildAdapters[i].daData = days[offsetDA + i].CorrectTime();
				}
				else
				{
					// The first cell past the data records offsetDA + i as the page end. For
					// example, 10 days, 6 cells and offsetDA 6 fill cells 0 to 3 and record 10.
					if (go.layoutGF.lastBoundAdapterDA == 0)
					{
						go.layoutGF.lastBoundAdapterDA = offsetDA + i;
						continue;
					}

					break;
				}
			}

			// A full page records offsetDA plus the cell count as its end.
			if (go.layoutGF.lastBoundAdapterDA == 0)
				go.layoutGF.lastBoundAdapterDA = (offsetDA + curChildAdapters.Count);
		}
		else if (MGUI.UIState == GUIState.ViewFO)
		{
			go.layoutGF.lastBoundAdapterFO = 0;
			int curChildAdaptersCount = Mathf.RoundToInt(go.layoutGF.SplitCount.x * go.layoutGF.SplitCount.y);
			FinishedOrder[] fos = FinishedOrder.Get((DateTime)go.chosenDACell.adapter.daData, curChildAdaptersCount, offsetFO);
			totalFO = FinishedOrder.Count((DateTime)go.chosenDACell.adapter.daData);

			for (int i = 0; i < curChildAdapters.Count; i++)
			{
				if (i < fos.Length)
				{
					curChildAdapters[i].foData = fos[i];
				}
				else 
				{ 
					// Each cell past the fetched orders gets null, and the first such cell records
					// offsetFO + i. For example, offsetFO 12 with 15 orders and 6 cells records
					// 15.
					if (go.layoutGF.lastBoundAdapterFO == 0)
					{
						curChildAdapters[i].foData = null;
						go.layoutGF.lastBoundAdapterFO = offsetFO + i;
					}
					else
					{
						curChildAdapters[i].foData = null;
					}
				}
			}

			if (go.layoutGF.lastBoundAdapterFO == 0)
				go.layoutGF.lastBoundAdapterFO = (offsetFO + curChildAdapters.Count);
		}


	}

	protected override void OnReSet()
	{
		curChildAdapters.Clear();
	}
}
