/*
 * Starts the unlock panel's tween at the last touch point and ends it with a y that is 100 less
 * than the start.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class Trans_OrderUnLock : Transistor
{
	internal GO_OrderUnLock go;

	public TweenPosition twPos;

	protected override void OnFindTargetTransform()
	{
		twPos.from = ((Vector2)UICamera.lastTouchPosition).BotLeftToCenterPerspective();
		twPos.to.y = twPos.from.y - 100;
	}
}
