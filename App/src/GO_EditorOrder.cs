/*
 * Drives the order editor panel and wires its adapter, layout and transition parts to itself. Each
 * show clears the adapter's fee, discount and note buffers, so the adapter reloads them from the
 * current order when it next binds. ApplyEditOrder copies the key boxes' values into those
 * buffers, sets GO_TableOrder.changed and hides the panel. When hiding finishes, the edit is
 * either saved through go_TableOrder, or the table view is restored and the EditorOrder state is
 * dropped. DeleteOrder cancels the current order after a short delay.
 */
using System.Collections.Generic;
using POS.Data;
using POS.Business;

public class GO_EditorOrder : StaticGraphicalObject<GO_EditorOrder>
{
	public Adapter_EditorOrder adapter;
	public Layout_EditorOrder layout;
	public Trans_EditorOrder trans;
	public GO_TableOrder go_TableOrder;

	protected override void OnInit()
	{
		Adapter = adapter;
		adapter.GO = adapter.go = this;
		this.Layout = layout;
		layout.GO = layout.go = this;
		this.Trans = this.trans = trans;
		trans.GO = trans.go = this;

		Rect.alpha = 0;
		Trans.GrTransObj.SetActive(false);
		ContentGr.SetActive(false);

		// Any keyboard input while the editor is shown extends the time before falling back to the
		// table view, but only while that timer is non-zero.
		KBInput.OnKBInput += (object s, GenericEventArgs a) => { if (vState == ViewState.Shown && GO_TableOrder.TimeToBackToTableView != 0) GO_TableOrder.ExtendTimeToBackToTableView(); };
	}

	protected override void OnShow()
	{
		MGUI.UIState = GUIState.EditorOrder;
		ContentGr.SetActive(true);
		Rect.alpha = 0;
		
		GO_TableOrder.ExtendTimeToBackToTableView();

		// The table view content stays hidden while editing and is reactivated only on the
		// unchanged path after hiding.
		GO_TableOrder.ContentGr.SetActive(false);

		adapter.bufFee = adapter.bufDisc = adapter.editFee = adapter.editDisc = null;
		adapter.bufNote = adapter.editNote = string.Empty;

		Trans.FindTargetTransform();
	}
	protected override void OnHide()
	{
		MGUI.InTransition = false;
		Rect.alpha = 0;

		GO_TableOrder.ExtendTimeToBackToTableView();
	}
	protected override void OnDoneWaitTransition()
	{
		if (vState == ViewState.Hidden)
		{
			Trans.GrTransObj.SetActive(false);
			ContentGr.SetActive(false);

			// When an edit was applied, SaveOrderEdit runs once hiding finishes. Otherwise the
			// table view is restored and the EditorOrder state is removed under the state-list
			// lock.
			if (GO_TableOrder.changed)
				go_TableOrder.SaveOrderEdit();
			else
			{
				GO_TableOrder.ContentGr.SetActive(true);

				lock (MGUI._UIStatesList)
					MGUI._UIStatesList.Remove(GUIState.EditorOrder);
			}
		}
	}
	protected override void OnTurnVisible()
	{
		Rect.alpha = 1;
	}

	public void DeselectKeyBox()
	{
		layout.kbBoxDisc.Selection(false);
		layout.kbBoxFee.Selection(false);
		layout.kbBoxNote.Selection(false);

		if (MGUI.KeyBoardVisible)
		{
			MGUI.UICloseKeyBoard();
		}
	}

	public void CloseOrCloseKeyBoard()
	{
		DeselectKeyBox();

		MGUI.UIGoBack();
	}
	
	public void DeleteOrder()
	{
		DeselectKeyBox();

		if (!MCheck.CanDelete)
			return;

		MGUI.Toast(ToastType.Overide, 1f, Localization.Get("Tst-DeleteOrder"));
		// The IsInvoking check keeps repeated taps to one pending cancel, which runs 0.3 s after
		// the toast.
		if (!IsInvoking("DoDeleteOrder"))
			Invoke("DoDeleteOrder", .3f);
	}
	void DoDeleteOrder()
	{
		// On success, BackUntilTable is set before going back. On failure the editor stays open
		// and shows a toast.
		if (MGUI.CurOrder.Cancel())
		{
			MGUI.BackUntilTable = true;
			MGUI.UIGoBack();
			MGUI.UIGoBackCallBack();
		}
		else
		{
			MGUI.Toast(ToastType.Overide, 2, Localization.Get("Tst-DeleteFailed"));
		}
	}
	public void ApplyEditOrder()
	{
		if (!MCheck.CanEditOrder)
			return;

		DeselectKeyBox();

		adapter.bufFee = layout.kbBoxFee.valAF.Clone();
		adapter.bufDisc = layout.kbBoxDisc.valAF.Clone();
		adapter.bufNote = layout.kbBoxNote.valNote;

		MGUI.BackUntilTable = false;

		GO_TableOrder.changed = true;

		GO_EditorOrder.Hide();
	}
}
