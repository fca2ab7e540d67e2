/*
 * Makes the detail panel open from the tapped menu entity. The size tweens start at the entity
 * image's width and height. The position tween starts at the entity's position plus the image's
 * local offset. Nothing is set without an entityMenu.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class Trans_MenuItemDetail : Transistor
{
	internal GO_MenuItemDetail go;

	public TweenWidth twW;
	public TweenHeight twH;
	public TweenPosition twPos;

	protected override void OnFindTargetTransform()
	{
		if (go.entityMenu == null)
			return;

		twW.from = go.entityMenu.img.width;
		twH.from = go.entityMenu.img.height;

		twPos.transform.position = go.entityMenu.transform.position;
		twPos.transform.localPosition += go.entityMenu.img.transform.localPosition;
		twPos.SetStartToCurrentValue();
	}
}
