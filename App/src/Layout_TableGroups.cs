/*
 * Lays out the table-group picker. Each cell is bound to the matching cell adapter of the picker's
 * adapter list, then the content group is placed relative to the screen size.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using Shark;

[Serializable]
public class Layout_TableGroups : LayoutList
{
    protected override void OnOnDoLayout()
    {
        CreateCellObjects();
        ReArrange();
    }

    protected override void OnCreateCellObjects()
    {
        for (var i = 0; i < Cells.Count; ++i)
        {
            Cells[i].Init();
            Cells[i].Adapter = ((GO_TableGroupsCell)Cells[i]).adapter
                = GO_TableGroups.s.adapter.curChildAdapters[i];
            Cells[i].LayOuting();
        }
    }

    protected override void OnReArrange()
    {
        // The position is (half the width minus 160, minus half the height). With a 1280×720
        // screen this is (480, -360). The 160 is half the 320 panel width set in
        // Trans_TableGroups.
        MT.VecPos2(GO_TableGroups.ContentGr.transform, (MGUI.whl.width * 0.5f) - 160f, MGUI.whl.height * -0.5f);
    }
}
