/*
 * Lays out the bar screen by creating one ticket object per ticket of the shared Adapter_Bar
 * instance, skipping served tickets while the GO_Bar filter is on, then arranging them.
 */
using System;
using UnityEngine;

[Serializable]
public class Layout_Bar : Layout_TicketsGrid 
{
	public Layout_Bar()
	{
	}

	protected override void OnOnDoLayout ()
	{
		CreateCellObjects();
		ReArrange();
	}

	protected override void OnCreateCellObjects()
	{
		for (int i = 0; i < Adapter<Adapter_Bar>.s.adapter_Tickets.Count; i ++)
		{
			if (StaticGraphicalObject<GO_Bar>.s.filtered && 
				Adapter<Adapter_Bar>.s.adapter_Tickets [i].bState == BarState.Served)
				continue;
			
			GO_BarsTicket goTicket = NGUITools.AddChild(TicketParent, TicketPrefab).GetComponent<GO_BarsTicket>();

			goTicket.Init();
			goTicket.Adapter = goTicket.adapter = Adapter<Adapter_Bar>.s.adapter_Tickets [i];
			goTicket.gameObject.SetActive(true);

			go_Tickets.Add(goTicket);
		}
	}
}
