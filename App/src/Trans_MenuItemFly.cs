/*
 * Animates a menu item flying from its recorded position and size on GO_TableOrder into the order
 * panel. When minimized, it shrinks to 48 by 48 at the panel's centre; otherwise it becomes a 350
 * by 72 row.
 */
using System;
using System.Linq;
using UnityEngine;

using Data = RMS.Data;

[System.Serializable]
public class Trans_MenuItemFly : Transistor
{
    internal GO_TableOrder go;
    public TweenWidth twW;
    public TweenHeight twH;
    public TweenPosition twPos;
    
    protected override void OnInitTrans()
    {
        GrTransObj.SetActive(false);
    }
    
    protected override void OnFindTargetTransform()
    {
        GrTransObj.SetActive(true);
        twW.from = twH.from = StaticGraphicalObject<GO_TableOrder>.s.menuItemSize;
        twPos.transform.position = StaticGraphicalObject<GO_TableOrder>.s.menuItemPos;
        twPos.SetStartToCurrentValue();
        twPos.to.x = StaticGraphicalObject<GO_TableOrder>.s.trans.Pos.x;
        if (GO_TableOrder.stt == Stt.Mini) {
            twPos.to.y = StaticGraphicalObject<GO_TableOrder>.s.trans.Pos.y;
            twW.to = 48;
            twH.to = 48;
        }
        else {
            // The target y is the panel's top edge, minus the header height and a further 70.
            twPos.to.y = StaticGraphicalObject<GO_TableOrder>.s.trans.Pos.y + StaticGraphicalObject<GO_TableOrder>.s.trans.Size.y * 0.5f - StaticGraphicalObject<GO_TableOrder>.s.trans.sizeOtherTop - 70;
            twW.to = 350;
            twH.to = 72;
        }
    }
}
