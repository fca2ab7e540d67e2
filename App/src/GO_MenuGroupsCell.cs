/*
 * Cell in a menu-group picker, where an adapter with a null MenuGroup stands for the localized
 * "All" entry. A click passes the cell's layout and group to GoMenuGroups.ChooseGroup, and
 * HighLight switches the cell between two colour pairs.
 */
using System;
using POS.Business;
using UnityEngine;

public class GO_MenuGroupsCell : GraphicalObject
{
    public GO_MenuGroups GoMenuGroups;
    public Adapter_MenuGroupsCell adapter;
    public Layout_MenuGroupsCell layoutC;


    protected override void OnInit()
    {
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
    }

  public void OnClick()
  {
    // OnInit never fills the typed adapter field, so each click recasts it from the base Adapter.
    adapter = (Adapter_MenuGroupsCell) this.Adapter;
    this.GoMenuGroups.ChooseGroup(layoutC, adapter.MenuGroup);
  }
}

[Serializable]
public class Adapter_MenuGroupsCell : Adapter
{
    internal GO_MenuGroupsCell go;
    internal MenuGroup MenuGroup;




    public Adapter_MenuGroupsCell(MenuGroup gMenuGroup)
  {
    // A null group is kept as null rather than replaced, so the chooser receives null for the
    // "All" entry.
    if (gMenuGroup == null)
    {
      this.MenuGroup = null;
      this.Name = Localization.Get("grMe-bt-All");
    }
    else
    {
      this.MenuGroup = gMenuGroup;
      this.Name = this.MenuGroup.Name;
    }
  }
}

[Serializable]
public class Layout_MenuGroupsCell : LayoutCell
{
    internal GO_MenuGroupsCell go;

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
    if (go == null)
      return;
    // Index 0 is the highlighted colour and 1 the normal one, so both colour arrays need at least
    // two entries.
    int htmlColor = doHighLight ? 0 : 1;
    this.lb.color = this.lbColors[htmlColor];
    this.bg.color = this.bgColors[htmlColor];
  }
}
