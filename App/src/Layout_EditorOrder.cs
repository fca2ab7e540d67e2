/*
 * Fills the order editor from Table.Current and MGUI.CurOrder. The fee and discount boxes are
 * bound to the adapter's edit copies against the order's checkout price, or against
 * Adapter_TableOrder.curPrice when there is no order. For online orders the note box is hidden and
 * the fee and discount boxes move to -74. Otherwise the note is shown, the boxes sit at 28, and
 * lbDetail shows the order ID.
 */
using System;
using POS.Data;
using POS.Business;

[Serializable]
public class Layout_EditorOrder : Layout
{
	internal GO_EditorOrder go;

	public UILabel lbName;
	public UILabel lbDetail;
	public KBBox kbBoxNote;
	public KBBox kbBoxFee;
	public KBBox kbBoxDisc;

	public Layout_EditorOrder() : base() { }

	protected override void OnDoLayout()
	{
		lbName.text = Table.Current.Name;

		ExtraEstimation eeRef = new ExtraEstimation(MGUI.CurOrder);
		kbBoxDisc.priceOnEditting = kbBoxFee.priceOnEditting = eeRef;
		kbBoxDisc.counterBox = kbBoxFee;
		kbBoxFee.counterBox = kbBoxDisc;

		if (MGUI.CurOrder != null)
		{
			kbBoxFee.BindData(go.adapter.editFee, MGUI.CurOrder.CheckoutPrice.Clone());
			kbBoxDisc.BindData(go.adapter.editDisc, MGUI.CurOrder.CheckoutPrice.Clone());
		}
		else
		{
			kbBoxFee.BindData(go.adapter.editFee, Adapter_TableOrder.curPrice);
			kbBoxDisc.BindData(go.adapter.editDisc, Adapter_TableOrder.curPrice);
		}

		//Hide Note if it's online order
		if (go.go_TableOrder.adapter.IsOnline)
		{
			kbBoxNote.gameObject.SetActive(false);
			kbBoxDisc.transform.VecPos(1, -74f);
			kbBoxFee.transform.VecPos(1, -74f);
		}
		else
		{
			kbBoxNote.gameObject.SetActive(true);
			kbBoxNote.BindData(go.adapter.editNote);
			kbBoxDisc.transform.VecPos(1, 28f);
			kbBoxFee.transform.VecPos(1, 28f);
			lbDetail.text = MGUI.CurOrder != null ? Localization.Get("str-OrderID") + " " + MGUI.CurOrder.ID.ToString() : string.Empty;
		}
	}
	protected override void OnReSet()
	{
		kbBoxDisc.ReSet();
		kbBoxFee.ReSet();
		kbBoxNote.ReSet();
	}
}
