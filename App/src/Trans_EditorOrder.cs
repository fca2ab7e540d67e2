/*
 * Starts the order editor's tween at the last touch point, converted with
 * BotLeftToCenterPerspective.
 */
using System;
using System.Linq;
using UnityEngine;
using POS.Data;
using POS.Business;

[Serializable]
public class Trans_EditorOrder : Transistor
{
	internal GO_EditorOrder go;

	public TweenPosition twPos;

	public Trans_EditorOrder() : base() { }

	protected override void OnFindTargetTransform()
	{
		twPos.from = ((Vector2)UICamera.lastTouchPosition).BotLeftToCenterPerspective();
	}
}
