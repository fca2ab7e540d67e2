/*
 * Holds the table-order cell open in the item editor and writes the editor's values back into it.
 * ApplyEditItem reads quantity, fee, discount and note from the key boxes on go.layout. A smaller
 * quantity splits the cell in two; otherwise the edits apply to the whole cell. The view cell is
 * then laid out again.
 */
using System;
using System.Linq;
using POS.Data;
using POS.Business;
using RMS.Data;

[Serializable]
public class Adapter_EditorItem : Adapter
{
	internal GO_EditorItem go;

	public GO_TableOrdersCell curGOTOCell;
	public Adapter_TableOrdersCell curAdapterTOCell;

	public Adapter_EditorItem() { }

	public void DeleteItem()
	{
		// Zeroing the quantity is the only step taken here, and no relayout follows.
		curAdapterTOCell.Quan = 0;
	}

	public void ApplyEditItem()
	{
		// Example: cell Quan 5 and editor quantity 2 give remained 3. The first two ordered items
		// move to a new cloned cell of quantity 2, and the last three stay in this cell.
		if (go.layout.kbBoxQuan.valQuan < curAdapterTOCell.Quan)
		{//editting partial items
			int remained = curAdapterTOCell.Quan - go.layout.kbBoxQuan.valQuan;
			Int32 nDivide = go.layout.kbBoxQuan.valQuan;
			Adapter_TableOrdersCell subToc = curAdapterTOCell.Clone();
			OrderedItem[] items_old = curAdapterTOCell.orderedItems.ToArray();
			// The items are copied to items_old before the list is cleared, so they can be split
			// between the two cells.
			curAdapterTOCell.orderedItems.Clear();
			for (int i = 0; i < items_old.Length; i++)
			{
				if (i < nDivide)
				{
					subToc.orderedItems.Add(items_old[i]);
				}
				else
				{
					curAdapterTOCell.orderedItems.Add(items_old[i]);
				}
			}
			subToc.Fee = AppliedFee.Create(go.layout.kbBoxFee.valAF.PercentageValue);
			subToc.Disc = AppliedFee.Create(go.layout.kbBoxDisc.valAF.PercentageValue);
			subToc.Price = curAdapterTOCell.Price.Clone();
			subToc.NoteText = go.layout.kbBoxNote.valNote;
			subToc.Quan = nDivide;

			GO_TableOrder.This.AddAdapter(subToc).LayOuting();

			curAdapterTOCell.Quan = remained;
			curGOTOCell.LayOuting();
		}
		else//edit all items
		{
			curAdapterTOCell.Fee = go.layout.kbBoxFee.valAF.Clone();
			curAdapterTOCell.Disc = go.layout.kbBoxDisc.valAF.Clone();
			curAdapterTOCell.NoteText = go.layout.kbBoxNote.valNote;

			curGOTOCell.unSaved = true;

			curGOTOCell.LayOuting();
		}
	}
}
