/*
 * Starts the PIN pad's tween at ChosenCell's position with a -40 offset and ends it 80 less in x.
 * After a successful login, the start y becomes 1.3 times the height of MGUI.whl.
 */
using System;
using System.Linq;

[Serializable]
public class Trans_StaffPinPad : Transistor
{
	public TweenPosition twPos;

	protected override void OnFindTargetTransform()
	{
		twPos.transform.position = GO_StaffPinPad.ChosenCell.transform.position;
		twPos.transform.VecAdd(2, -40f);
		twPos.SetStartToCurrentValue();

		twPos.to.x = twPos.transform.localPosition.x - 80;
	}

	public void FindTargetLoggedInSuccess()
	{
		twPos.from.y = MGUI.whl.height * 1.3F;
	}
}
