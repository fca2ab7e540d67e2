/*
 * Starts the checkout view's position tween from the last touch point, converted by
 * MT.BotLeftToCenterPerspective.
 */
using UnityEngine;

using Business = POS.Business;
using Data = RMS.Data;

[System.Serializable]
public class Trans_CheckOut : Transistor
{
    internal GO_CheckOut go;
    
    public TweenPosition twPos;
    
    protected override void OnFindTargetTransform()
    {
        twPos.from = MT.BotLeftToCenterPerspective(UICamera.lastTouchPosition);
    }
}
