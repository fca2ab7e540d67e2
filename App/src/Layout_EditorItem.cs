/*
 * Fills the item editor from the cell being edited: the name, the fee and discount boxes, the
 * note, and a quantity box bound to the cell's quantity. The fee and discount boxes are linked to
 * each other and share one price estimate. OnReSet resets all four boxes.
 */
using System;
using POS.Data;
using POS.Business;
using RMS.Data;

[Serializable]
public class Layout_EditorItem : Layout
{
	internal GO_EditorItem go;

	public UILabel lbName;
	public KBBox kbBoxNote;
	public KBBox kbBoxFee;
	public KBBox kbBoxDisc;
	public KBBox kbBoxQuan;

	public Layout_EditorItem() { }

	protected override void OnDoLayout()
	{
		lbName.text = go.adapter.curAdapterTOCell.Name;

		// The estimate uses the first ordered item when there is one, and otherwise the cell's
		// price.
		ExtraEstimation eeRef = (go.adapter.curAdapterTOCell.orderedItems.Count > 0) ?
			new ExtraEstimation(go.adapter.curAdapterTOCell.orderedItems[0]) :
			new ExtraEstimation(go.adapter.curAdapterTOCell.Price);
		kbBoxDisc.priceOnEditting = kbBoxFee.priceOnEditting = eeRef;
		kbBoxDisc.counterBox = kbBoxFee;
		kbBoxFee.counterBox = kbBoxDisc;

		// A missing fee or discount binds as a zero AppliedFee. Values and price are cloned, so
		// editing leaves the cell's objects untouched until ApplyEditItem.
		if (go.adapter.curAdapterTOCell.Fee != null)
			kbBoxFee.BindData(go.adapter.curAdapterTOCell.Fee.Clone(), go.adapter.curAdapterTOCell.Price.Clone());
		else
			kbBoxFee.BindData(AppliedFee.Create(0), go.adapter.curAdapterTOCell.Price.Clone());
		
		if (go.adapter.curAdapterTOCell.Disc != null)
			kbBoxDisc.BindData(go.adapter.curAdapterTOCell.Disc.Clone(), go.adapter.curAdapterTOCell.Price.Clone());
		else
			kbBoxDisc.BindData(AppliedFee.Create(0), go.adapter.curAdapterTOCell.Price.Clone());

		kbBoxNote.BindData(go.adapter.curAdapterTOCell.NoteText);
		kbBoxQuan.BindData(go.adapter.curAdapterTOCell.Quan, go.adapter.curAdapterTOCell.Quan);
	}
	protected override void OnReSet()
	{
		kbBoxDisc.ReSet();
		kbBoxFee.ReSet();
		kbBoxNote.ReSet();
		kbBoxQuan.ReSet();
	}
}
