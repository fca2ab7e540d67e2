/*
 * A row of a table's order list. Its adapter groups saved OrderedItems of one menu item under a
 * count Quan that may differ from how many items are saved. Plus and Minus change Quan in place,
 * mark the row and GO_TableOrder as changed, and redraw through UpdateText. The layout picks a
 * trash-table, editing or sum presentation from MGUI.UIState. ReSizeForList and ReSizeForSum
 * switch the row height.
 */
using System;
using System.Collections.Generic;
using POS.Business;
using RMS.Data;
using UnityEngine;

public class GO_TableOrdersCell : GraphicalObject
{
    /// <summary>
    /// When set, UpdateText marks the name with LbFormat("i") and black.
    /// </summary>
    public bool unSaved;
    /// <summary>
    /// Set by Plus and Minus; UpdateText clears it once Quan again equals orderedItems.Count.
    /// </summary>
    public bool unSavedQuan;
    public GO_TableOrder go_TableOrder;
    public GO_EditorItem go_EditorItem;
    public Adapter_TableOrdersCell adapter;
    public Layout_TableOrdersCell layoutC;


    protected override void OnInit()
    {
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
    }

  public void OnClick()
  {
    // Editing opens only in ViewOrder and never for the trash table; the shared editor gets this
    // cell and adapter before it is shown.
    if (MGUI.UIState != GUIState.ViewOrder || Adapter_TableOrder.table.ID == MGUI.TrashTableID)
      return;
    this.go_EditorItem.adapter.curGOTOCell = this;
    this.go_EditorItem.adapter.curAdapterTOCell = this.adapter;
    StaticGraphicalObject<GO_EditorItem>.Show();
  }

  public void Plus()
  {
    if (!MCheck.CanEditItem)
      return;
    // Quan rises in place when it is below the saved count (3 saved, Quan 2 becomes 3), or for a
    // new row with no saved items, note, discount or fee; otherwise a further item with the same
    // menu item and scale goes through AddItem.
    if (adapter.Quan < adapter.orderedItems.Count || adapter.orderedItems.Count == 0 && string.IsNullOrEmpty(adapter.NoteText) && (adapter.Disc == null || adapter.Disc.IsEmpty) && (adapter.Fee == null || adapter.Fee.IsEmpty))
    {
      ++adapter.Quan;
      this.unSavedQuan = true;
      this.layoutC.UpdateText();
      this.go_TableOrder.MarkChanged(true);
    }
    else
      this.go_TableOrder.AddItem(BusinessEntity<MenuItem, MenuItemData>.Get(adapter.MIID), adapter.Scale, Vector3.zero, 0, false);
  }

  public void Minus()
  {
    // A drop fails at zero or without edit rights, and going to or below the saved count also
    // needs delete rights: with 2 saved, Quan 3 drops to 2 on edit rights alone, but Quan 2 needs
    // CanDelete too.
    if (this.adapter.Quan <= 0 || this.adapter.Quan <= this.adapter.orderedItems.Count && !MCheck.CanDelete || (!MCheck.CanEditItem || this.adapter.Quan <= 0))
      return;
    --this.adapter.Quan;
    this.unSavedQuan = true;
    this.layoutC.UpdateText();
    // Outside the trash table the table view is hidden and the menu view shown if it isn't
    // already.
    GO_TableOrder.hasMenu = true;
    if (Adapter_TableOrder.table.ID != MGUI.TrashTableID)
      MCView<Table, ViewTable>.Hide();
    if (MCView<MenuItem, ViewMenu>.vState != ViewState.Shown && Adapter_TableOrder.table.ID != MGUI.TrashTableID)
      MCView<MenuItem, ViewMenu>.Show();
    this.go_TableOrder.MarkChanged(true);
  }
}

[Serializable]
public class Adapter_TableOrdersCell : Adapter
{
    internal GO_TableOrdersCell go;
    /// <summary>
    /// Menu item ID that Plus uses to look up the MenuItem when it must add a new item.
    /// </summary>
    internal ulong MIID;
    internal OrderState OrderState;
    public bool TrashTable;
    public AppliedFee Fee;
    public AppliedFee Disc;
    public string NoteText;
    public Price Price;
    public bool Scalable;
    /// <summary>
    /// Saved items folded into this row; most quantity and state logic compares Quan with its
    /// Count.
    /// </summary>
    public List<OrderedItem> orderedItems = new List<OrderedItem>();
    public int Quan = 1;
    public decimal Scale = 1.0M;




    public Adapter_TableOrdersCell(OrderedItem gOrderedItem, bool trashTable)
  {
    // A null item leaves the defaults: Quan 1, Scale 1 and an empty list.
    if (gOrderedItem == null)
      return;
    this.TrashTable = trashTable;
    this.orderedItems.Add(gOrderedItem);
    this.Name = gOrderedItem.Name;
    this.MIID = gOrderedItem.MenuItemID;
    this.Quan = 1;
    // Without ViewTable.CanCheckOrderState the state stays Gray and UpdateText applies no state
    // colour.
    this.OrderState = ViewTable.CanCheckOrderState ? gOrderedItem.CheckItemState() : OrderState.Gray;
    this.Disc = gOrderedItem.Discount.Clone();
    this.Fee = gOrderedItem.ExtraFee.Clone();
    this.NoteText = gOrderedItem.NoteText;
    this.Price = gOrderedItem.Price;
    // Without a MenuItem, Scalable stays false and Scale stays 1.
    if (gOrderedItem.MenuItem != null)
    {
      this.Scalable = gOrderedItem.MenuItem.Scalable;
      this.Scale = gOrderedItem.Scale;
    }
  }

  private Adapter_TableOrdersCell()
  {
  }

  /// <summary>
  /// A row for a menu item with nothing saved yet: empty list, Quan 1 and no note, discount or fee,
  /// which is exactly the case where Plus increments in place.
  /// </summary>
  public Adapter_TableOrdersCell(MenuItem gMenuItem)
  {
    this.MIID = gMenuItem.ID;
        this.Name = gMenuItem.Name;
        this.Price = gMenuItem.Price;
        this.Scalable = gMenuItem.Scalable;

    }

    /// <summary>
    /// Only MIID, Name, Price (through Price.Clone) and Scale carry over; Quan returns to 1, the
    /// item list is empty, and note, fee, discount, Scalable and OrderState take their defaults.
    /// </summary>
    public Adapter_TableOrdersCell Clone()
    {
        return new Adapter_TableOrdersCell
        {
            MIID = this.MIID,
            Name = this.Name,
            Price = this.Price.Clone(),
            Scale = this.Scale
        };
    }
}

[Serializable]
public class Layout_TableOrdersCell : LayoutCell
{
    internal GO_TableOrdersCell go;
    public UILabel lbName;
  public UILabel lbDetail;
  public UILabel lbQuan;
  public UILabel lbPrice;
  public GameObject iconNote;
  public GameObject buttMinus;
  public GameObject buttPlus;
  public UISprite bg;
  public UIWidget wg;
  public BoxCollider collie;
  /// <summary>
  /// Fee text built by UpdateText; the name width is 220 when it is empty and 145 otherwise.
  /// </summary>
  private string strFees = string.Empty;
  /// <summary>
  /// Row heights applied by ReSizeForList and ReSizeForSum.
  /// </summary>
  public int sizeList = 73;
  public int sizeSum = 66;
    
  protected override void OnOnDoLayout()
  {
    bg.gameObject.SetActive(true);
    // Trash rows clear quantity and price and show the first item's elapsed update time, its staff
    // name and the note; minus is offered only to staff with StaffPermissions.Female.
    if (go.adapter.TrashTable && go.adapter.orderedItems.Count > 0)
    {
      iconNote.SetActive(false);
      lbQuan.text = lbPrice.text = string.Empty;
      if (go.adapter.Quan <= 0)
        lbName.text = MT.LbFormat("s", go.adapter.Name.LbColor(Color.black)) + "\n";
      else
        lbName.text = go.adapter.Name + "\n";
      string s = go.adapter.orderedItems[0].LastUpdate.CorrectTime().TimeSpanText() + " " + Localization.Get("by") + " " + BusinessEntity<Staff, StaffData>.Get(go.adapter.orderedItems[0].LastStaff.ID).Name;
      this.lbName.width = string.IsNullOrEmpty(this.strFees) ? 220 : 145;
      this.lbDetail.text = s + " " + Localization.Get("from") + " " + go.adapter.NoteText;
      this.buttMinus.SetActive(Staff.Current.IsAny(StaffPermissions.Female));
      this.buttPlus.SetActive(false);
      this.bg.width = 355;
      this.lbName.fontSize = 27;
      this.lbQuan.fontSize = 33;
      this.lbDetail.fontSize = 20;
            this.lbName.transform.VecPos2(-120f, -33f);
      this.lbDetail.transform.VecPos2(177f, -52f);
    }
    else if (MGUI.UIState == GUIState.ViewOrder || MGUI.UIState == GUIState.EditorItem)
    {
      this.iconNote.SetActive(!string.IsNullOrEmpty(go.adapter.NoteText));
      this.lbPrice.text = string.Empty;
      // strFees is cleared before UpdateText refills it, and the width below depends on the
      // result, so this order must hold.
      this.strFees = string.Empty;
      UpdateText();
            
      this.lbName.width = string.IsNullOrEmpty(this.strFees) ? 220 : 145;
      this.buttMinus.SetActive(true);
      this.buttPlus.SetActive(true);
      this.bg.width = 355;
      this.lbName.fontSize = 27;
      this.lbQuan.fontSize = 33;
      this.lbDetail.fontSize = 22;
            this.lbName.transform.VecPos2(-120f, -33f);
      this.lbDetail.transform.VecPos2(82f, -35f);
      this.lbQuan.transform.VecPos2(148f, -32f);
    }
    else
    {
      // States other than the three handled leave the cell as it was.
      if (MGUI.UIState != GUIState.ViewOrderSum)
        return;
      this.buttMinus.SetActive(false);
      this.buttPlus.SetActive(false);
      this.iconNote.SetActive(false);
      this.bg.width = 450;
      this.strFees = string.Empty;
      this.UpdateText();
      // The price is Quan times the first item's CheckoutPrice (2 × 15 gives "30"), so this mode
      // needs at least one saved item.
      this.lbPrice.text = (go.adapter.Quan * go.adapter.orderedItems[0].CheckoutPrice).ToString();
      this.lbName.fontSize = 22;
      // This overwrites the name UpdateText just wrote with the first item's name and its
      // short-form price.
      this.lbName.text = go.adapter.orderedItems[0].Name + " (" + go.adapter.orderedItems[0].Price.ToShortString(11, true, "K", "M", "B", "T") + ")";
      this.lbQuan.fontSize = 22;
      this.lbDetail.fontSize = 22;
            this.lbName.transform.VecPos2(-222f, -35f);
      this.lbDetail.transform.VecPos2(91f, -35f);
      this.lbQuan.transform.VecPos2(15f, -35f);
    }
  }

  public void UpdateText()
  {
    // Trash rows get only the plain or black LbFormat("s") name with a trailing newline; quantity
    // and fee text stay untouched.
    if (!go.adapter.TrashTable)
    {
      lbName.text = go.adapter.Name;
      if (go.adapter.Quan <= 0)
        lbName.text = MT.LbFormat("s", lbName.text.LbColor(Color.black));
      if (go.adapter.Scalable)
      {
        if (MGUI.UIState == GUIState.ViewOrderSum)
        {
          // Scalable rows show scale and count with colour markup; Scale 0.5 and Quan 2 read
          // "0.5kg" over "x2", and outside the sum view they sit on one line scaled to 0.7.
          lbQuan.text = go.adapter.Scale + "[c][bebebe]kg[-][/c]\n[c][bebebe]x[-][/c]" + go.adapter.Quan;
          lbQuan.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        else
        {
          lbQuan.text = "\n" + go.adapter.Scale + "[c][bebebe]kg[-][/c] [c][bebebe]x[-][/c]" + go.adapter.Quan;
          float fab = 0.7f;
          lbQuan.transform.localScale = new Vector3(fab, fab, 1f);
        }
      }
      else
      {
        lbQuan.text = "[c][bebebe]x[-][/c]" + go.adapter.Quan;
        lbQuan.transform.localScale = new Vector3(1f, 1f, 1f);
      }
      if (go.unSaved)
        lbName.text = MT.LbFormat("i", lbName.text.LbColor(Color.black));
      // Once Quan returns to the saved count the pending-quantity flag is dropped and the name
      // loses that mark.
      if (go.unSavedQuan && go.adapter.Quan != go.adapter.orderedItems.Count)
        lbName.text = MT.LbFormat("i", lbName.text.LbColor(Color.black));
      else
        go.unSavedQuan = false;
      
      // State colour (orange or darker green) applies only when nothing is pending; other states
      // keep the plain name.
      if (!go.unSaved && !go.unSavedQuan && ViewTable.CanCheckOrderState)
      {
        if (go.adapter.OrderState == OrderState.Orange)
          lbName.text = lbName.text.LbColor(MC.JalmezaOrange);
        else if (go.adapter.OrderState == OrderState.Green)
          lbName.text = lbName.text.LbColor(Color.green.ColDarker(2));
      }

      // Fee and discount are combined, and the sign of their fixed value against Price picks the
      // text: positive gets "+", negative stays as is, zero or null leaves strFees unchanged, so
      // callers reset it first.
      AppliedFee af = go.adapter.Fee + go.adapter.Disc;
      decimal v = af != null ? af.ToFixed(go.adapter.Price).Value : 0;
      if (af != null && v > 0)
        strFees = "+" + af.ToPercentage(go.adapter.Price);
      else if (af != null && v < 0)
        strFees = af.ToPercentage(go.adapter.Price);
      lbDetail.text = strFees;
    }
    else if (go.adapter.Quan <= 0)
      lbName.text = MT.LbFormat("s", go.adapter.Name.LbColor(Color.black)) + "\n";
    else
      lbName.text = go.adapter.Name + "\n";
  }

  /// <summary>
  /// Background, widget and collider height all take sizeList (73 by default); the collider's x and
  /// z sizes are kept.
  /// </summary>
  public void ReSizeForList()
  {
    UIWidget hana = this.wg;
    int cur = this.sizeList;
    this.bg.height = cur;
    int num = cur;
    hana.height = num;
    this.collie.size = new Vector3(this.collie.size.x, (float) this.sizeList, this.collie.size.z);
  }

  /// <summary>
  /// Same as ReSizeForList but with sizeSum (66 by default).
  /// </summary>
  public void ReSizeForSum()
  {
    UIWidget hana = this.wg;
    int cur = this.sizeSum;
    this.bg.height = cur;
    int num = cur;
    hana.height = num;
    this.collie.size = new Vector3(this.collie.size.x, (float) this.sizeSum, this.collie.size.z);
  }
}
