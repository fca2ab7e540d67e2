/*
 * Renders one line of a finished order's summary: the adapter wraps an OrderedItemData plus a
 * quantity, and the layout reads both through go.adapter to show the name with a quantity prefix,
 * any discount or fee as a percentage, and the line total. OnInit assigns the layout to Layout and
 * sets both its GO and go back-references.
 */
using System;
using POS.Business;
using RMS.Data;
using UnityEngine;

public class GO_FinishedOrderSumsCell : GraphicalObject
{
    public Adapter_FinishedOrderSumsCell adapter;
    public Layout_FinishedOrderSumsCell layoutC;



    protected override void OnInit()
    {
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
    }
}

[Serializable]
public class Adapter_FinishedOrderSumsCell : Adapter
{
    internal GO_FinishedOrderSumsCell go;

    public OrderedItemData orderedItemData;
    /// <summary>
    /// Starts at 1 and the constructor leaves it there, so the row shows one unit unless a caller
    /// assigns another count.
    /// </summary>
    public int quan = 1;




    public Adapter_FinishedOrderSumsCell(OrderedItemData gOrderedItemData)
  {
    this.orderedItemData = gOrderedItemData;
    this.Name = this.orderedItemData.Name;
  }
}

[Serializable]
public class Layout_FinishedOrderSumsCell : LayoutCell
{

    internal GO_FinishedOrderSumsCell go;

    public UILabel lbName;
    public UILabel lbPercent;
    public UILabel lbPrice;



    protected override void OnOnDoLayout()
    {
        // Only the count is coloured; quan 2 and name "Tea" give a coloured "2", then "x  Tea".
        this.lbName.text = (go.adapter.quan.ToString() ?? "").LbColor(MC.JalmezaOrange) + "x  " + go.adapter.Name;
        var oid = go.adapter.orderedItemData;
        // A discount or fee appears only when it exists and its fixed value against Price is
        // non-zero; the fee gets a leading "+", the discount none, and the two are joined with no
        // separator.
        string s1 = oid.Discount != null && oid.Discount.ToFixed(oid.Price).Value != 0 ? "" + oid.Discount.ToPercentage(oid.Price) : "";
        string s2 = oid.ExtraFee != null && oid.ExtraFee.ToFixed(oid.Price).Value != 0 ? "+" + oid.ExtraFee.ToPercentage(oid.Price) : "";
        this.lbPercent.text = s1 + s2;
        // Line total is quan times Price, e.g. 3 × 2.50 gives "7.50".
        this.lbPrice.text = "" + ((decimal)this.go.adapter.quan * oid.Price);
    }
}
