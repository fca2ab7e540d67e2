/*
 * Shows a password prompt for logging the shop out over the app settings screen, whose content it
 * hides while shown and restores once hidden. ShopLogOut makes the panel transparent and shows a
 * toast. After 0.32 s, ExecuteShopLogOut passes the entered password to Shop.Logout.
 */
using UnityEngine;
using POS.Business;

public class GO_ShopLogOut : StaticGraphicalObject<GO_ShopLogOut>
{
	public Operator op;
	public GO_Action goAction;
	public GO_AppSettings goAppSettings;

	public Layout_ShopLogOut layout;
	public Trans_ShopLogOut trans;

	public KBBox kbBoxPass;

	protected override void OnInit()
	{
		this.Layout = layout;
		layout.GO = layout.go = this;
		this.Trans = this.trans = trans;
		trans.GO = trans.go = this;

		Rect.alpha = 0;
		Trans.GrTransObj.SetActive(false);
		ContentGr.SetActive(false);
	}
	protected override void OnShow()
	{
		MGUI.UIState = GUIState.ShopLogOut;

		GO_AppSettings.ContentGr.SetActive(false);
		ContentGr.SetActive(true);
		Rect.alpha = 0;

		Trans.FindTargetTransform();
	}
	protected override void OnHide()
	{
		kbBoxPass.ReSet();
		MGUI.InTransition = false;
		Rect.alpha = 0;
	}
	protected override void OnDoneWaitTransition()
	{
		if (vState == ViewState.Hidden)
		{
			Trans.GrTransObj.SetActive(false);
			GO_AppSettings.ContentGr.SetActive(true);
			ContentGr.SetActive(false);
		}
	}
	protected override void OnTurnVisible()
	{
		Rect.alpha = 1;
	}

	public void DeselectKeyBox()
	{
		kbBoxPass.Selection(false);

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

	public void ShopLogOut() 
	{
		Rect.alpha = 0;

		MGUI.Toast(ToastType.Overide, 2f, Localization.Get("ac-bt-LogOut"));
		// IsInvoking keeps repeated taps to one pending logout.
		if (!IsInvoking("ExecuteShopLogOut"))
			Invoke("ExecuteShopLogOut", .32f);
	}

	void ExecuteShopLogOut()
	{
		bool result = Shop.Logout(kbBoxPass.strVal);
		Debug.Log("ShopLogOut result " + result);

		// On success, the prompt, settings and action screens are hidden, the whole UI state list
		// is cleared under its lock, and op shows the shop login input. On failure the panel
		// becomes visible again with an error toast.
		if (result)
		{
			DeselectKeyBox();

			GO_ShopLogOut.Hide();

			GO_AppSettings.Hide();

			GO_Action.Hide();

			lock (MGUI._UIStatesList)
				MGUI._UIStatesList.Clear();

			op.ShowShopLoginInput();
		}
		else
		{
			Rect.alpha = 1;
			MGUI.Toast(ToastType.Overide, 2, Localization.Get("Prmt-ShopLogOutFailed"));
		}
	}
}
