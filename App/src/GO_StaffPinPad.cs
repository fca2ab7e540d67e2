/*
 * Collects a four-digit staff PIN for the staff cell in ChosenCell, either from on-screen buttons
 * through PinInput or from number keys in OnGUI. On the fourth digit it logs out any current
 * staff, starts an asynchronous login with the PIN and clears the entry. The login callback only
 * stores its result in static fields. Update reads them on a later frame and either completes the
 * login through GO_Action or reports the failure.
 */
using System;
using System.Linq;
using UnityEngine;
using POS.Business;
using Shark.Runtime;

public class GO_StaffPinPad : StaticGraphicalObject<GO_StaffPinPad>
{
	public static GO_ActionCell ChosenCell = null;

	public Layout_StaffPinPad layout;
	public Trans_StaffPinPad trans;

	string curPin = string.Empty;

	/// <summary>
	/// The login callback writes these and Update consumes them. staffStateChanged is cleared
	/// before the result is handled, so each result is processed once.
	/// </summary>
	static bool staffStateChanged;
	static RMS.Security.LoginResult staffState;

	Event curEvent;

	protected override void OnInit()
	{
		this.Layout = layout;
		layout.GO = layout.GO = this;
		this.Trans = this.trans = trans;
		trans.GO = trans.GO = this;

		Rect.alpha = 0;
		Trans.GrTransObj.SetActive(false);
		ContentGr.SetActive(false);
	}
	protected override void OnShow()
	{
		MGUI.UIState = GUIState.ViewAPinPad;

		GO_Action.ContentGr.SetActive(false);
		ContentGr.SetActive(true);
		Rect.alpha = 0;

		Trans.FindTargetTransform();
	}
	protected override void OnHide()
	{
		MGUI.InTransition = false;
		Rect.alpha = 0;

		// ChosenCell must be set here. If the chosen staff member is now current, the hide
		// transition starts from the position set by FindTargetLoggedInSuccess.
		if (Staff.Current != null && 
			Staff.Current.ID == ChosenCell.adapter.staff.ID)
		{
			trans.FindTargetLoggedInSuccess();
		}
	}
	protected override void OnDoneWaitTransition()
	{
		if (vState == ViewState.Hidden)
		{
			Trans.GrTransObj.SetActive(false);
			GO_Action.ContentGr.SetActive(true);
			ContentGr.SetActive(false);
		}
	}
	protected override void OnTurnVisible()
	{
		Rect.alpha = 1;

		MGUI.Toast(ToastType.Overide, 1f, Localization.Get("Tst-PinInut"));
	}

	public void PinInput(string str)
	{
		curPin += str;

		layout.lbPin.text += "*";

		// Only an exact length of 4 triggers the login, and the entered PIN is cleared right after
		// the login starts.
		if (curPin.Length == 4)
		{
			layout.pinLoadingGr.SetActive(true);
			layout.pinInputGr.SetActive(false);

			Staff.Current?.Logout();
			ChosenCell.adapter.staff.LoginASync(curPin, LoginASyncCallBack, null);

			ClearPin();
		}
	}
	void LoginASyncCallBack(RMS.Security.LoginResult result, object state)
	{
		staffStateChanged = true;
		staffState = result;
	}

	void Update()
	{
		if (staffStateChanged)
		{
			staffStateChanged = false;
			if (staffState == RMS.Security.LoginResult.Success)
			{
				GO_Action.This.Rect.alpha = 0;
				GO_Action.This.LoginSuccess();

				return;
			}

			if (staffState == RMS.Security.LoginResult.Failed_UNMATCHED_PIN)
			{
				// A wrong PIN keeps the pad open. LoginFailed brings back the input group and
				// plays the animation on the transition object.
				LoginFailed("<SL>2");
				return;
			}

			// Any other result closes the pad with a toast of the localized message and the result
			// name. The <SL>3 marker is removed before display.
			LoginFailed("error<SL>3" + Localization.Get("Tst-LoginFailed") + "\n" + staffState.ToString());
		}
	}
	void LoginFailed(string str)
	{
		if (str.Contains("<SL>2"))
		{
			MGUI.Toast(ToastType.Overide, 1f, Localization.Get("Tst-WrongPin"));

			layout.pinLoadingGr.SetActive(false);
			layout.pinInputGr.SetActive(true);

			trans.GrTransObj.GetComponent<Animation>().Play();
		}
		else if (str.Contains("<SL>3"))
		{
			MGUI.Toast(ToastType.Overide, 3, str.Replace("<SL>3", string.Empty));
			GO_StaffPinPad.Hide();
		}
	}

	public static void ClearPin()
	{
		GO_StaffPinPad.This.layout.lbPin.text = GO_StaffPinPad.This.curPin = string.Empty;
	}
	void OnGUI()
	{
		if (vState != ViewState.Shown)
			return;

		if (ChosenCell == null)
			return;

		if (!layout.pinInputGr.activeInHierarchy)
			return;

		curEvent = Event.current;

		if (!curEvent.isKey)
		{
			curEvent = null;
			return;
		}

		// Backspace clears the whole PIN, not one digit. Non-digit keys are ignored.
		if (Input.GetKeyUp(KeyCode.Backspace))
			ClearPin();
		else if (char.IsNumber(curEvent.character))
			PinInput(curEvent.character.ToString());
	}
}
