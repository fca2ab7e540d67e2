/*
 * Computes the target size of the table-group picker before it animates in. The cell count is
 * TableGroup.Count plus the leading "no group" cell. The height is Padding, plus 60 + Padding per
 * cell, plus Padding again, at a fixed width of 320. It sets the tween end values and limits the
 * panel's clip height to the screen height.
 */
using UnityEngine;

using POS.Business;

using RMS.Data;

using Shark;


[System.Serializable]
public class Trans_TableGroups : Transistor
{
    internal GO_TableGroups go;

    public TweenHeight twPadH;
    public TweenWidth twPadW;

    protected override void OnFindTargetTransform()
    {
        // The + 1 matches the null-group cell that Adapter_TableGroups inserts first.
        go.layoutL.NeededCellCount = TableGroup.Count + 1;

        Size.x = 320;
        Size.y = go.layoutL.Padding;
        // Example: with 5 groups and Padding 8, there are 6 cells, so the height is 8 + 6 × 68 + 8
        // = 424.
        Size.y += go.layoutL.NeededCellCount*(60+go.layoutL.Padding);
        Size.y += go.layoutL.Padding;

		twPadH.to = (int)Size.y;
        twPadW.to = (int)Size.x;

        var uiMain = GO.ContentGr.GetComponent<UIPanel>();
        // With that 424 height on a 400-high screen, the clip height becomes 400.
        uiMain.baseClipRegion = Size.y < MGUI.whl.height 
                                    ?  new Vector4(uiMain.baseClipRegion.x, 
                                                 uiMain.baseClipRegion.y, 
                                                 uiMain.baseClipRegion.z, 
                                                 Size.y )
                                    : new Vector4(uiMain.baseClipRegion.x, 
                                                 uiMain.baseClipRegion.y, 
                                                 uiMain.baseClipRegion.z, 
                                                 MGUI.whl.height );
    }
}
