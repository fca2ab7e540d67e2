/*
 * Computes the target size of the printing-groups panel before its transition. It asks for one
 * cell more than PrintingGroup.Count. The height is padding, plus one 60-high row with padding for
 * each cell, plus padding again, at a fixed width of 320. It sets the tween end values and limits
 * the panel's clip height to the screen height.
 */
using UnityEngine;

using POS.Business;

using RMS.Data;

using Shark;

[System.Serializable]
public class Trans_PrintGroups : Transistor
{
    internal GO_PrintGroups go;

    public TweenHeight twPadH;
    public TweenWidth twPadW;

    protected override void OnFindTargetTransform()
    {
        // The extra cell presumably mirrors a leading "no group" cell in the list.
        go.layoutL.NeededCellCount = PrintingGroup.Count + 1;

        Size.x = 320;
        // Example: with 3 groups and Padding 10, there are 4 cells, so the height is 10 + 4 × 70 +
        // 10 = 300.
        Size.y = go.layoutL.Padding;
        Size.y += go.layoutL.NeededCellCount * (60 + go.layoutL.Padding);
        Size.y += go.layoutL.Padding;

        // The tweens take whole numbers, so fractional sizes are truncated.
        twPadH.to = (int)Size.y;
        twPadW.to = (int)Size.x;

        var uiMain = GO.ContentGr.GetComponent<UIPanel>();
        // Only the clip height changes, to the smaller of Size.y and the screen height. The x, y
        // and z values are kept.
        uiMain.baseClipRegion = Size.y < MGUI.whl.height
                                    ? new Vector4(uiMain.baseClipRegion.x,
                                                 uiMain.baseClipRegion.y,
                                                 uiMain.baseClipRegion.z,
                                                 Size.y)
                                    : new Vector4(uiMain.baseClipRegion.x,
                                                 uiMain.baseClipRegion.y,
                                                 uiMain.baseClipRegion.z,
                                                 MGUI.whl.height);
    }
}
