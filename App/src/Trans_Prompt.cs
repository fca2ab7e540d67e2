/*
 * Computes the target size of the prompt dialog before it animates in. The dialog grows from the
 * last touch point. It writes the adapter's message and detail into the labels, measures them, and
 * adds a row for each button plus padding. The result sets the tween end values and the clip
 * height, which is capped at the screen height.
 */
using System;
using System.Linq;


using System.Xml.Serialization;

using UnityEngine;


using Shark;


[System.Serializable]
public class Trans_Prompt : Transistor
{
    internal GO_Prompt go;

    public TweenHeight   twPadH;
    public TweenWidth    twPadW;
    public TweenPosition twPos;

    protected override void OnFindTargetTransform()
    {
        // The position tween starts at the last touch, converted from bottom-left to centre-based
        // coordinates.
        twPos.from = MT.BotLeftToCenterPerspective(UICamera.lastTouchPosition);

        // This count is what Layout_Prompt uses to bind cells one-to-one with the adapter's
        // buttons.
        go.layoutL.NeededCellCount = go.adapter.curChildAdapters.Count;
        // The texts must be set before the measurements below, since the bounds are measured from
        // the current label contents, including the added newlines.
        go.layoutL.lbMessage.text  = "\n" + go.adapter.message;
        go.layoutL.lbDetail.text   = go.adapter.detail + "\n";

        Size.x = 455;
        Size.y = 0;
        // Example: with a 40-high message, a 30-high detail, 2 buttons and Padding 10, the height
        // is 40 + 30 + 2 × 70 + 40 = 250.
        Size.y += NGUIMath.CalculateRelativeWidgetBounds(go.layoutL.lbMessage.transform, true).size.y;
        Size.y += NGUIMath.CalculateRelativeWidgetBounds(go.layoutL.lbDetail.transform, true).size.y;
        Size.y += go.layoutL.NeededCellCount * (60 + go.layoutL.Padding);
        Size.y += go.layoutL.Padding * 4;

        twPadH.to = (int)Size.y;
        twPadW.to = (int)Size.x;

        var uiMain = GO.ContentGr.GetComponent<UIPanel>();
        // If Size.y reaches or exceeds the screen height, the clip height becomes the screen
        // height. Otherwise it is Size.y.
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
