/*
 * Drives a view that lists every staff member except the one logged in, and handles login, logout
 * and where the app goes after a login. GO_Action wires its adapter, layout and transition parts
 * in OnInit. Adapter_Action builds one cell adapter per listed staff, and Layout_Action grows the
 * cell list to the needed count, binds cells by index and hides any extra cells. While the view is
 * showing or shown, Update runs a small state machine that requests today's gross amount for a
 * staff member with ViewInfo and appends it to the name label once the callback reports it.
 * LoginSuccess trims or clears MGUI's state list, then opens the bar view or the table view, or
 * restores a kicked-out session, depending on permissions and the kick-out flags.
 */
using System;
using System.Collections.Generic;
using POS.Business;
using POS.Net;
using POS.UI;
using RMS.Data;
using RMS.Net;
using Shark.Runtime;
using UnityEngine;
using Staff = POS.Business.Staff;
using Table = POS.Business.Table;

/// <summary>
/// The instance is reached statically through s, which Adapter_Action and Layout_Action use to read
/// each other's data.
/// </summary>
public class GO_Action : StaticGraphicalObject<GO_Action>
{
	public Adapter_Action adapter;
	public Layout_Action layoutL;
	public Trans_Action trans;

	private static bool _staticInit;
	/// <summary>
	/// Drives the logged-in branches of the layout and the adapter's skipping of the current staff.
	/// </summary>
	public static bool isLoggedIn { get { return Staff.Current != null; } }

	/// <summary>
	/// Sets the base Adapter, Layout and Trans together with their back-references, and starts
	/// invisible with alpha 0 and the content and transition objects inactive until the view is
	/// shown.
	/// </summary>
	protected override void OnInit()
	{
		Adapter = adapter;
		adapter.GO = this;

		Layout = layoutL;
		layoutL.GO = this;

		Trans = trans;
		trans.GO = trans.go = this;

		Rect.alpha = 0;

		Trans.GrTransObj.SetActive(false);
		ContentGr.SetActive(false);
	}

	private bool tableOrderTransWasActive;
	private bool tableOrderContentWasActive;
	protected override void OnShow()
	{
		UIOperator.SetUpdatable(UIViews.Action, true);
		// This check reads the previous UI state, so it must run before UIState is switched to
		// ViewA.
		if (MGUI.UIState == GUIState.ViewOrder || MGUI.UIState == GUIState.ViewOrderSum)
			GO_TableOrder.Freze(false);
		MGUI.UIState = GUIState.ViewA;
		ContentGr.SetActive(true);
		Trans.FindTargetTransform();
		// Alpha stays 0 during the transition; OnTurnVisible raises it to 1.
		Rect.alpha = 0;
	}

	protected override void OnHide()
	{
		UIOperator.SetUpdatable(UIViews.Action, false);
	}

	static int lastStaffLength;
	static DateTime staffLastDataModifiedUtc;
	protected override void OnDoneWaitTransition()
	{
		// Only a finished hide deactivates the objects; if the UI state is still an order view,
		// the table order is unfrozen.
		if (vState == ViewState.Hidden)
		{
			Trans.GrTransObj.SetActive(false);
			ContentGr.SetActive(false);
			if (MGUI.UIState == GUIState.ViewOrder || MGUI.UIState == GUIState.ViewOrderSum)
				GO_TableOrder.UnFreze();
		}
	}

	protected override void OnTurnVisible()
	{
		Rect.alpha = 1;

		// Resetting to None makes the next Update frame request the gross amount for whoever is
		// now current.
		curStaffGrossAmount = string.Empty;
		grossAmountState = GrossAmountState.None;
	}

	public static bool skipAlert = false;
	public static void DataUpdated()
	{
		skipAlert = true;
		// The adapter is rebound first so that curChildAdapters is fresh before CreateCellObjects
		// binds cells to it by index.
		s.adapter.BindData();
		s.layoutL.CreateCellObjects();
		s.layoutL.ReArrange();
		// Images are reloaded only when there are cells and they have been bound to adapters.
		if (s.layoutL.cellsHaveAdapters && s.layoutL.Cells.Count > 0)
			s.layoutL.UpdateStaffIMG();
	}

	/// <summary>
	/// None means a request is needed, Trying means a request is in flight, Got means the amount
	/// has arrived and waits to be shown, and NoNeed means there is nothing to do.
	/// </summary>
	public enum GrossAmountState
	{
		None,
		Trying,
		Got,
		NoNeed,
	}
	/// <summary>
	/// Starts as NoNeed, so nothing is requested until OnTurnVisible sets None.
	/// </summary>
	internal GrossAmountState grossAmountState = GrossAmountState.NoNeed;
	internal string curStaffGrossAmount = string.Empty;
	void Update()
	{
		try
		{
			if (vState != ViewState.Showing && vState != ViewState.Shown)
				return;

			// With no current staff the state stays None and is checked again on the next frame.
			if (grossAmountState == GrossAmountState.None)
				if (Staff.Current != null)
				{
					layoutL.lbStaffCurrent.text = Staff.Current.Name;
					if (Staff.Current.IsAny(StaffPermissions.ViewInfo))
					{
						Staff.Current.GetTodayGrossAmountASync(GetTodayGrossAmountASyncCBk, null);
						grossAmountState = GrossAmountState.Trying;
					}
					else
					{
						grossAmountState = GrossAmountState.NoNeed;
					}
				}

			// UpdateGrossAmount sets NoNeed, so the amount is appended only once per visit.
			if (grossAmountState == GrossAmountState.Got)
				layoutL.UpdateGrossAmount();
		}
		catch (Exception x)
		{
			// The exception is logged and swallowed; the next frame runs the checks again.
			Debug.LogError(x);
		}
	}

	void GetTodayGrossAmountASyncCBk(Price price, object state)
	{
		// Price is turned into display text through its explicit string conversion.
		curStaffGrossAmount = (string)price;
		grossAmountState = GrossAmountState.Got;
	}

	/// <summary>
	/// Stores the chosen cell for the pin pad; LoginSuccess later copies the staff image from it.
	/// </summary>
	public static void LoginThis(GO_ActionCell gChosenCell)
	{
		GO_StaffPinPad.ChosenCell = gChosenCell;
		GO_StaffPinPad.Show();
		ContentGr.SetActive(false);
	}

	public static bool ManualLogOut;
	/// <summary>
	/// ManualLogOut makes LoginSuccess take the normal path even when MGUI.WasKickedOut is set, and
	/// rebinding puts the logged-out staff back into the list.
	/// </summary>
	public void LogOutCurrentStaff()
	{
		Staff tagStaff = Staff.Current;
		if (tagStaff != null)
			tagStaff.Logout();

		ManualLogOut = true;
		ReSet();
		trans.FindTargetTransform();
		adapter.BindData();
		LayOuting();
	}

	public void LoginSuccess()
	{
		MGUI.InTransition = false;
		GO_StaffPinPad.Hide();
		ReSet();

		// Requires GO_StaffPinPad.ChosenCell, which LoginThis sets.
		for (int i = 0; i < layoutL.UITextureCurStaffIMGS.Length; i++)
			layoutL.UITextureCurStaffIMGS[i].mainTexture = GO_StaffPinPad.ChosenCell.layoutC.img.mainTexture;

		Hide();

		// After a kick-out only the action and pin pad states are removed, so the earlier states
		// are kept for KickedOutRestore; otherwise the whole history is cleared under the same
		// lock.
		if (MGUI.WasKickedOut)
		{
			lock (MGUI._UIStatesList)
			{
				MGUI._UIStatesList.Remove(GUIState.ViewAPinPad);
				MGUI._UIStatesList.Remove(GUIState.ViewA);
			}
		}
		else
			lock (MGUI._UIStatesList)
				MGUI._UIStatesList.Clear();

		Staff tagStaff = Staff.Current;
		// Staff who have Bar and lack Manage go to the bar view; everyone else takes one of the
		// later branches.
		if (tagStaff.IsAll(StaffPermissions.Bar) &&
			tagStaff.IsAny(StaffPermissions.Bar) &&
			!tagStaff.IsAny(StaffPermissions.Manage))
		{
			ViewTable.Hide();
			ViewTable.s.loadingIndicator.SetActive(false);

			GO_Bar.ReSet();
			StaticGraphicalObject<GO_Bar>.vState = ViewState.Initialized;
			GO_Bar.Show();

			// Restoring happens only for a kick-out, not after a manual logout.
			if (MGUI.WasKickedOut && !ManualLogOut)
				MGUI.KickedOutRestore(true);
		}
		else if (!MGUI.WasKickedOut || ManualLogOut)
		{
			// Every other visible view is hidden, both flags are cleared, and the table view
			// becomes the active state.
			for (int i = 0; i < MGUI.s.allViews.Count; i++)
			{
				MCView tmpView = MGUI.s.allViews[i].GetComponent<MCView>();
				if (tmpView != null && tmpView.vState != ViewState.Hidden)
					tmpView.Hide();
			}
			MGUI.WasKickedOut = ManualLogOut = false;

			GO_Bar.Hide();
			GO_TableOrder.Hide();

			ViewTable.Show();
			MGUI.UIState = GUIState.ViewT;
		}
		else if (MGUI.WasKickedOut && !ManualLogOut)
			MGUI.KickedOutRestore(false);
	}
}
[Serializable]
public class Adapter_Action : Adapter
{
	internal GO_Action go;

	public List<Adapter_ActionCell> curChildAdapters = new List<Adapter_ActionCell>();

	/// <summary>
	/// When no staff is logged in, the ID stays 0, but the isLoggedIn check stops that 0 from
	/// excluding anyone. A null staff array gives an empty list. For example, 5 staff with one
	/// logged in gives 4 adapters, which matches NeededCellCount in CreateCellObjects.
	/// </summary>
	protected override void OnBindData()
	{
		ulong loggedStaffID;
		if (Staff.Current != null)
			loggedStaffID = Staff.Current.ID;
		else
			loggedStaffID = 0;

		curChildAdapters.Clear();
		Staff[] allStaffs = VALS.AllStaffs();
		for (int i = 0, len = allStaffs?.Length ?? 0; i < len; i++)
		{
			if (GO_Action.isLoggedIn && allStaffs[i].ID == loggedStaffID)
				continue;

			curChildAdapters.Add(new Adapter_ActionCell(allStaffs[i]));
		}
	}

	protected override void OnReSet()
	{
		curChildAdapters.Clear();
	}
}
[Serializable]
public class Layout_Action : LayoutList
{
	public UILabel lbStaffCurrent;
	public UILabel lbHostIndicator;
	public UITexture[] UITextureCurStaffIMGS;
	public GameObject buttFinishedOrders;
	public GameObject buttStaffLogOut;
	public GameObject buttSetting;
	public GameObject solidDimBG;
	public Transform space;

	/// <summary>
	/// Sets the logged-out layout. In clipOffset, the clip height of 830 becomes an offset of -415,
	/// half the height.
	/// </summary>
	protected override void OnOnInitLayout()
	{
		lbStaffCurrent.text = Localization.Get("slg-bt-Login");
		MT.VecPos2(lbStaffCurrent.transform, 380 * -1, 35 * -1);
		MT.VecPos(space, 2, 65 * -1);

		UITextureCurStaffIMGS[0].gameObject.SetActive(false);
		buttFinishedOrders.SetActive(false);
		buttStaffLogOut.SetActive(false);
		buttSetting.SetActive(false);

		solidDimBG.SetActive(true);

		UIPanel cPanel = GO_Action.ContentGr.GetComponent<UIPanel>();
		cPanel.baseClipRegion = new Vector4(cPanel.baseClipRegion.x, cPanel.baseClipRegion.y, cPanel.baseClipRegion.z, 830);
		MT.VecPos2(cPanel.transform, (MGUI.whl.width * 0.5f) - 200, (MGUI.whl.height * 0.5f) - 70);
		cPanel.clipOffset = new Vector2(0, cPanel.baseClipRegion.w * -0.5f);
	}

	protected override void OnOnDoLayout()
	{
		CreateCellObjects();
		ReArrange();

		if (GO_Action.isLoggedIn)
		{
			lbStaffCurrent.text = Staff.Current.Name;
			MT.VecPos2(lbStaffCurrent.transform, 280 * -1, 55 * -1);
			MT.VecPos(space, 2, 115 * -1);
		}
		else
		{
			lbStaffCurrent.text = Localization.Get("slg-bt-Login");
			MT.VecPos2(lbStaffCurrent.transform, 380 * -1, 35 * -1);
			MT.VecPos(space, 2, 65 * -1);
		}

		// The logged-in controls and the dim background or host indicator are mutually exclusive.
		var flag = GO_Action.isLoggedIn;
		UITextureCurStaffIMGS[0].gameObject.SetActive(flag);
		buttFinishedOrders.SetActive(flag);
		buttStaffLogOut.SetActive(flag);
		buttSetting.SetActive(flag);
		solidDimBG.SetActive(!flag);
		lbHostIndicator.gameObject.SetActive(!flag);
		lbHostIndicator.text = Localization.Get(Host.Started ? "str-Host" : "str-Client").ToUpperInvariant();
	}

	internal bool cellsHaveAdapters;

	protected override void OnCreateCellObjects()
	{
		for (int i = 0; i < Cells.Count; i++)
		{
			// Cells beyond the adapter count are hidden instead of being bound, so cell
			// objects are never removed, only reused.
			if (i >= GO_Action.s.adapter.curChildAdapters.Count)
			{
				Cells[i].gameObject.SetActive(false);
				continue;
			}

			Cells[i].gameObject.SetActive(true);
			Cells[i].Init();
			// The same adapter is stored in the base Adapter and in the cell's typed field.
			Cells[i].Adapter = ((GO_ActionCell)Cells[i]).adapter = GO_Action.s.adapter.curChildAdapters[i];
			Cells[i].LayOuting();
		}

		cellsHaveAdapters = true;
	}

	/// <summary>
	/// When logged in, the clip is shorter (690 instead of 760) and the panel sits 50 units lower,
	/// which leaves room for the larger staff header set in OnOnDoLayout.
	/// </summary>
	protected override void OnReArrange()
	{
		UIPanel cPanel = GO_Action.ContentGr.GetComponent<UIPanel>();
		if (GO_Action.isLoggedIn)
		{
			cPanel.baseClipRegion = new Vector4(cPanel.baseClipRegion.x, cPanel.baseClipRegion.y, cPanel.baseClipRegion.z, 690);
			MT.VecPos2(cPanel.transform, (MGUI.whl.width * 0.5f) - 200, (MGUI.whl.height * 0.5f) - 120);
		}
		else
		{
			cPanel.baseClipRegion = new Vector4(cPanel.baseClipRegion.x, cPanel.baseClipRegion.y, cPanel.baseClipRegion.z, 760);
			MT.VecPos2(cPanel.transform, (MGUI.whl.width * 0.5f) - 200, (MGUI.whl.height * 0.5f) - 70);
		}
		cPanel.clipOffset = new Vector2(0, cPanel.baseClipRegion.w * -0.5f);
	}

	public void UpdateStaffIMG()
	{
		// The loop stops at the first cell whose layout is not a Layout_ActionCell.
		for (int i = 0; i < Cells.Count; i++)
			if (Cells[i].Layout is Layout_ActionCell)
				((Layout_ActionCell)Cells[i].Layout).LoadIMG();
			else
				break;
	}

	/// <summary>
	/// Appends to the label, so it relies on Update having just set the label to the staff name.
	/// Setting NoNeed keeps it from appending again.
	/// </summary>
	public void UpdateGrossAmount()
	{
		if (Staff.Current == null)
		{
			GO_Action.s.grossAmountState = GO_Action.GrossAmountState.NoNeed;
			return;
		}

		lbStaffCurrent.text += "\n[sub]" + MT.LbColor(GO_Action.s.curStaffGrossAmount, MC.JalmezaOrange);

		GO_Action.s.grossAmountState = GO_Action.GrossAmountState.NoNeed;
	}

	protected override void OnOnReSet()
	{
		cellsHaveAdapters = false;
	}

	public override void CreateCellObjects()
	{
		if (scroll == null)
			scroll = GO_Action.ContentGr.GetComponent<UIScrollView>();
		scroll.ResetPosition();

		// With Staff.Count 5 and someone logged in, 4 cells are needed. Max keeps the count at 0
		// if there are no staff but Current is set.
		NeededCellCount = Math.Max(0, Staff.Count - (Staff.Current == null ? 0 : 1));
		// Only the shortfall is instantiated; if Cells already has enough, the loop count is 0 or
		// less and nothing is added.
		for (int i = NeededCellCount - Cells.Count, j = 0; j < i; j++)
		{
			GraphicalObject tmp = NGUITools.AddChild(CellParent, CellPrefab).GetComponent<GraphicalObject>();
			tmp.gameObject.SetActive(true);
			Cells.Add(tmp);
		}

		OnCreateCellObjects();
	}
}
[Serializable]
public class Trans_Action : Transistor
{
	internal GO_Action go;

	protected override void OnFindTargetTransform()
	{

	}
}
