/*
 * Cell in a table-group picker, where an adapter with a null TableGroup stands for the localized
 * "All" entry. A click forwards the group to GoTableGroups.ChooseGroup, and HighLight switches
 * between two colour pairs.
 */
using System;
using POS.Business;
using UnityEngine;

public class GO_TableGroupsCell : GraphicalObject
{
    public GO_TableGroups GoTableGroups;
    public Adapter_TableGroupsCell adapter;
    public Layout_TableGroupsCell layoutC;


    protected override void OnInit()
    {
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
    }

  public void OnClick()
  {
    // OnInit never fills the typed adapter field, so each click recasts it from the base Adapter.
    adapter = (Adapter_TableGroupsCell) this.Adapter;
    this.GoTableGroups.ChooseGroup(adapter.tableGroup);
  }
}

[Serializable]
public class Adapter_TableGroupsCell : Adapter
{
    internal GO_TableGroupsCell go;
    internal TableGroup tableGroup;




    public Adapter_TableGroupsCell(TableGroup gTableGroup)
  {
    if (gTableGroup == null)
    {
      // A null group stays null and gets the localized "All" name, so the chooser receives null
      // for that entry.
      this.tableGroup = null;
      this.Name = Localization.Get("grTabl-bt-All");
    }
    else
    {
      this.tableGroup = gTableGroup;
      this.Name = this.tableGroup.Name;
    }
  }
}

[Serializable]
public class Layout_TableGroupsCell : LayoutCell
{
        
    internal GO_TableGroupsCell go;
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
