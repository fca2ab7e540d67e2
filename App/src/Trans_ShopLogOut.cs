/*
 * Starts the logout panel's tween at the settings logout button's position with a -40 offset,
 * copied into the tween start.
 */
using System;
using UnityEngine;

[Serializable]
public class Trans_ShopLogOut : Transistor
{
	internal GO_ShopLogOut go;

	public TweenPosition twPos;
	public Transform buttSettingShopLogOut;

	protected override void OnFindTargetTransform()
	{
		twPos.transform.position = buttSettingShopLogOut.position;
		twPos.transform.VecAdd(2, -40f);
		twPos.SetStartToCurrentValue();
	}
}
