/*
 * Cell in a printing-group picker, where an adapter with a null PrintingGroup stands for the
 * localized "All" entry. A click forwards the group to Go_PrintGroups.ChooseGroup, and HighLight
 * switches between two colour pairs.
 */
using System;
using POS.Business;
using UnityEngine;

public class GO_PrintGroupsCell : GraphicalObject
{
    public GO_PrintGroups Go_PrintGroups;
    public Adapter_PrintGroupsCell adapter;
    public Layout_PrintGroupsCell layoutC;


    protected override void OnInit()
    {
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
    }

  public void OnClick()
  {
    // OnInit never fills the typed adapter field, so each click recasts it from the base Adapter.
    adapter = (Adapter_PrintGroupsCell) this.Adapter;
    this.Go_PrintGroups.ChooseGroup(adapter.printGroup);
  }
}

[Serializable]
public class Adapter_PrintGroupsCell : Adapter
{
    internal GO_PrintGroupsCell go;
    internal PrintingGroup printGroup;




    public Adapter_PrintGroupsCell(PrintingGroup gPrintGroup)
  {
    // A null group stays null and gets the localized "All" name, so the chooser receives null for
    // that entry.
    if (gPrintGroup == null)
    {
      this.printGroup = null;
      this.Name = Localization.Get("grPrint-bt-All");
    }
    else
    {
      this.printGroup = gPrintGroup;
      this.Name = this.printGroup.Name;
    }
  }
}

[Serializable]
public class Layout_PrintGroupsCell : LayoutCell
{

    internal GO_PrintGroupsCell go;

    public UILabel lb;
    public UISprite bg;
    public Color[] lbColors;
    public Color[] bgColors;



    protected override void OnOnDoLayout()
    {
        lb.text = GO.Adapter.Name;
    }

    public void HighLight(bool doHighLight)
    {
        // Index 0 is the highlighted colour and 1 the normal one; both colour arrays need at least
        // two entries.
        int htmlColor = doHighLight ? 0 : 1;
        this.lb.color = this.lbColors[htmlColor];
        this.bg.color = this.bgColors[htmlColor];
    }
}
