/*
 * Resets the PIN pad on every layout. The content is placed from the tween transform's local x,
 * and the input group is shown instead of the loading group. The name and picture are copied from
 * ChosenCell, and the PIN is cleared.
 */
using System;
using UnityEngine;

[Serializable]
public class Layout_StaffPinPad : Layout
{
	public GameObject pinInputGr;
	public GameObject pinLoadingGr;

	public UILabel lb;
	public UILabel lbPin;
	public UITexture img;

	public Layout_StaffPinPad() : base() { }

	protected override void OnDoLayout()
	{
		GO_StaffPinPad.ContentGr.transform.VecPos(1, GO_StaffPinPad.This.trans.twPos.transform.localPosition.x);

		pinLoadingGr.SetActive(false);
		pinInputGr.SetActive(true);

		lb.text = GO_StaffPinPad.ChosenCell.adapter.Name;
		img.mainTexture = GO_StaffPinPad.ChosenCell.layoutC.img.mainTexture;

		GO_StaffPinPad.ClearPin();
	}
}
