/*
 * Runs a drag-to-unlock panel for the table order. Each show puts the drag pad at -185. Dragging
 * it past 185 hides the panel and clears GO_TableOrder.locked. Releasing it short of 185 makes
 * Update slide it back.
 */
using UnityEngine;

public class GO_OrderUnLock : StaticGraphicalObject<GO_OrderUnLock>
{
	public GO_TableOrder go_TableOrder;

	public Trans_OrderUnLock trans;
	public Transform dragPad;
	private bool movingBack = false;
	private bool dragable = false;

	protected override void OnInit()
	{
		this.Trans = this.trans;
		trans.GO = trans.go = this;

		Rect.alpha = 0;
		Trans.GrTransObj.SetActive(false);
		ContentGr.SetActive(false);
	}
	protected override void OnShow()
	{
		ContentGr.SetActive(true);
		Rect.alpha = 0;
		dragPad.VecPos(1, -185f);
		// dragable lets the unlock branch in OnDrag run only once per show, because OnDrag clears
		// it.
		dragable = true;

		Trans.FindTargetTransform();
	}
	protected override void OnHide()
	{
		MGUI.InTransition = false;

		Rect.alpha = 0;
	}
	protected override void OnDoneWaitTransition()
	{
		if (vState == ViewState.Hidden)
		{
			Trans.GrTransObj.SetActive(false);
			ContentGr.SetActive(false);
		}
	}
	protected override void OnTurnVisible()
	{
		ContentGr.transform.VecPos(2, trans.twPos.to.y);

		Rect.alpha = 1;
	}

	void Update()
	{
		if (!movingBack)
			return;

		// Each frame VecLerp moves the pad toward -185. Once localPosition.x is -184 or less, the
		// pad is snapped to exactly -185 and the return stops.
		dragPad.VecLerp(1, -185f);
		if (dragPad.localPosition.x > -184)
			return;

		dragPad.VecPos(1, -185f);
		movingBack = false;
	}

	public void OnDragEnd()
	{
		if (dragPad.localPosition.x < 185)
		{
			movingBack = true;
			return;
		}
	}
	public void OnDrag()
	{
		if (dragable && dragPad.localPosition.x > 185)
		{
			dragable = false;

			GO_OrderUnLock.Hide();
			dragPad.VecPos(1, -185f);

			GO_TableOrder.ExtendTimeToBackToTableView();
			GO_TableOrder.locked = false;
			GO_TableOrder.This.layoutL.UpdateVisual_LockOrder();

			return;
		}
		if (dragable && dragPad.localPosition.x <= -185)
		{
			dragPad.VecPos(1, -185f);

			return;
		}
	}
}
