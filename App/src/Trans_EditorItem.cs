/*
 * Starts the item editor's tween at the edited cell's position with a -40 offset, copied into the
 * tween start.
 */
using System;
using POS.Data;
using POS.Business;


[Serializable]
public class Trans_EditorItem : Transistor
{
	internal GO_EditorItem go;

	public TweenPosition twPos;

	public Trans_EditorItem() { }

	protected override void OnFindTargetTransform()
	{
		twPos.transform.position = go.adapter.curGOTOCell.transform.position;
		twPos.transform.VecAdd(2, -40f);
		twPos.SetStartToCurrentValue();
	}
}
