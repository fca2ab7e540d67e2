/*
 * Runs the app settings view: a list of setting cells, each with an executioner that applies,
 * resets or reverts its setting, plus an update button and a developer-mode trigger. OnInit
 * configures RMSApplicationUpdator, wires the adapter, layout and transition parts, and
 * initializes each cell's executioner. Apply and Reset run on every executioner, clear the changed
 * flag and go back, while hiding with the flag still set reverts each setting. Trans_AppSettings
 * computes the content height, and Layout_AppSettings clips the cell panel to that height or to
 * the screen height, whichever is smaller.
 */
using System;
using System.Collections.Generic;
using POS.Business;
using POS.Net;
using RMS.Data;
using RMS.Net;
using UnityEngine;
using Staff = POS.Business.Staff;

public class GO_AppSettings : StaticGraphicalObject<GO_AppSettings>
{
	public GO_Action goAction;
	public Adapter_AppSettings adapter;
	public Layout_AppSettings layoutL;
	public Trans_AppSettings trans;

	/// <summary>
	/// The name the central server knows the app's builds by.
	/// </summary>
	public const string ApplicationName = "ahapos";

	protected override void OnInit()
	{
		// Only Android sets the OS; other platforms keep the updater's existing value.
		if (Application.platform == RuntimePlatform.Android)
			RMSApplicationUpdator.OperationSystem = RMS.Data.OS.Android;
		RMSApplicationUpdator.ApplicationName = ApplicationName;
		// System.Version throws unless AppVersionName parses, for example as "1.2.3".
		RMSApplicationUpdator.CurrentVersion = new Version(Operator.s.AppVersionName);

		adapter.GO = adapter.go = this;
		Adapter = adapter;
		layoutL.GO = layoutL.go = this;
		Layout = layoutL;
		trans.GO = trans.go = this;
		Trans = trans;

		Rect.alpha = 0;

		Trans.GrTransObj.SetActive(false);
		ContentGr.SetActive(false);

		// curChildAdapters is already populated here, since OnBindData only reads its count. Each
		// executioner gets its adapter before Init.
		for (int i = 0; i < adapter.curChildAdapters.Count; i++)
		{
			adapter.curChildAdapters[i].executioner.adapter = adapter.curChildAdapters[i];
			adapter.curChildAdapters[i].executioner.Init();
		}
	}

	protected override void OnShow()
	{
		MGUI.UIState = GUIState.ViewSettings;
		// The action view's content is hidden while settings are open; OnDoneWaitTransition turns
		// it back on after a hide.
		GO_Action.ContentGr.SetActive(false);
		ContentGr.SetActive(true);
		Trans.FindTargetTransform();
		Rect.alpha = 0;
	}

	protected override void OnHide()
	{
		// ApplySetting and ResetSetting clear changed before going back, so only an unconfirmed
		// exit reverts.
		if (adapter.changed)
			for (int i = 0; i < adapter.curChildAdapters.Count; i++)
				adapter.curChildAdapters[i].executioner.RevertChangedSetting();
		adapter.changed = false;
	}

	protected override void OnDoneWaitTransition()
	{
		if (vState == ViewState.Hidden)
		{
			Trans.GrTransObj.SetActive(false);
			ContentGr.SetActive(false);
			GO_Action.ContentGr.SetActive(true);
		}
	}

	protected override void OnTurnVisible()
	{
		Rect.alpha = 1;

		// Any nonzero value enables polling, and a past time such as 1 makes the first refresh run
		// on the next frame; UpdateVisual sets 0 to stop.
		timeToUpdateButtUpdate = 1;
	}

	public void ApplySetting()
	{
		for (int i = 0; i < adapter.curChildAdapters.Count; i++)
			adapter.curChildAdapters[i].executioner.ApplySetting();
		adapter.changed = false;
		MGUI.UIGoBack();
	}

	public void ResetSetting()
	{
		for (int i = 0; i < adapter.curChildAdapters.Count; i++)
			adapter.curChildAdapters[i].executioner.ResetSetting();
		adapter.changed = false;
		MGUI.UIGoBack();
	}

	internal float timeToUpdateButtUpdate;
	void Update()
	{
		if (MGUI.UIState != GUIState.ViewSettings)
			return;

		if (timeToUpdateButtUpdate == 0 || RealTime.time < timeToUpdateButtUpdate)
			return;
		// For example, a refresh at 10.2 seconds schedules the next one for 10.7.
		timeToUpdateButtUpdate = RealTime.time + 0.5f;
		layoutL.UpdateVisual();
	}

	public GameObject devModeTriggerer;
	public UI2DSprite devModeMark;
	int devModeTriggerCount = 0;
	/// <summary>
	/// Each call toggles the mark. While DevMode is off, the count rises only on calls that show
	/// the mark, up to 5. So calls 1, 3, 5, 7 and 9 count, and the tenth call finds the count at 5,
	/// turns DevMode on, hides the mark and resets the count.
	/// </summary>
	public void TriggerDevMode()
	{
		devModeMark.gameObject.SetActive(!devModeMark.gameObject.activeSelf);
		devModeMark.color = MGUI.DevMode ? Color.red : MC.mJalmezaOrange();
		if (!MGUI.DevMode && devModeTriggerCount < 5 && devModeMark.gameObject.activeSelf) devModeTriggerCount++;
		else if (!MGUI.DevMode && devModeTriggerCount == 5)
		{
			MGUI.DevMode = true;
			devModeMark.gameObject.SetActive(false);
			devModeTriggerCount = 0;
		}
	}
}
[Serializable]
public class Adapter_AppSettings : Adapter
{
	internal GO_AppSettings go;

	public bool changed;
	public List<Adapter_AppSettingsCell> curChildAdapters = new List<Adapter_AppSettingsCell>();

	protected override void OnBindData()
	{
		go.layoutL.NeededCellCount = curChildAdapters.Count;
	}
}
[Serializable]
public class Layout_AppSettings : LayoutList
{
	internal GO_AppSettings go;

	public UILabel lbButtUpdate;
	public UILabel lbTitle;

	public GameObject buttShopLogOut;

	public GameObject buttApplyChanges;

	protected override void OnOnDoLayout()
	{
		buttShopLogOut.SetActive(Staff.Current != null && Staff.Current.IsAny(StaffPermissions.Option) && Host.Started);

		UpdateVisual();
		CreateCellObjects();
		ReArrange();
	}

	protected override void OnCreateCellObjects()
	{
		for (int i = 0; i < Cells.Count; i++)
		{
			// Cells are bound by index, so there must be no more cells than child adapters; here
			// the adapter is set before Init.
			Cells[i].Adapter = ((GO_AppSettingsCell)Cells[i]).adapter = go.adapter.curChildAdapters[i];
			Cells[i].Init();
			Cells[i].LayOuting();
		}
	}

	protected override void OnReArrange()
	{
		// The header is placed at half of the smaller of the content height and the screen height.
		MT.VecPos(go.trans.GrOtherObjTop.transform, 2, go.trans.Size.y < MGUI.whl.height ? go.trans.Size.y * 0.5f : MGUI.whl.height * 0.5f);

		UIPanel cPanel = GO.ContentGr.GetComponent<UIPanel>();
		if (go.trans.Size.y < MGUI.whl.height)
		{
			// With Size.y 600, a header of 100 and padding 10, the clip is 490 high.
			cPanel.baseClipRegion = new Vector4(cPanel.baseClipRegion.x, cPanel.baseClipRegion.y, cPanel.baseClipRegion.z, go.trans.Size.y - go.trans.grOtherSize - Padding);
			MT.VecPos(cPanel.transform, 2, (go.trans.Size.y * 0.5f) - go.trans.grOtherSize - Padding);
		}
		else
		{
			cPanel.baseClipRegion = new Vector4(cPanel.baseClipRegion.x, cPanel.baseClipRegion.y, cPanel.baseClipRegion.z, MGUI.whl.height - go.trans.grOtherSize - Padding);
			MT.VecPos(cPanel.transform, 2, (MGUI.whl.height * 0.5f) - go.trans.grOtherSize - Padding);
		}
		cPanel.clipOffset = new Vector2(0, cPanel.baseClipRegion.w * -0.5f);
	}

	public void UpdateVisual()
	{
		if (MGUI.UIState != GUIState.ViewSettings) return;
		if (go == null || go.adapter == null)
			return;

		buttApplyChanges.SetActive(go.adapter.changed);

		lbButtUpdate.text = Localization.Get("st-bt-Update");
		// For example, 512 of 2048 bytes downloaded shows 25%.
		if (!RMSApplicationUpdator.UpdateAvailable && RMSApplicationUpdator.DownloadingInformation != null) lbButtUpdate.text = Localization.Get("st-bt-Updating") + Mathf.RoundToInt((float)RMSApplicationUpdator.DownloadedByteCount / (float)RMSApplicationUpdator.DownloadingInformation.Size * 100) + "%";
		else if (!RMSApplicationUpdator.UpdateAvailable && RMSApplicationUpdator.DownloadingInformation == null)
		{
			lbButtUpdate.text = Localization.Get("st-bt-Updated");
			// Stops Update's polling once no update is pending and nothing is downloading.
			go.timeToUpdateButtUpdate = 0;
		}

		lbTitle.text = Localization.Get("st-lb-VwName") + " (" + Operator.s.AppVersionName + ")";

		if (Cells.Count > 0)
			for (int i = 0; i < Cells.Count; i++)
				Cells[i].LayOuting();
	}
}
[Serializable]
public class Trans_AppSettings : Transistor
{
	internal GO_AppSettings go;

	public TweenHeight twPadH;
	public TweenPosition twPos;

	public float grOtherSize;

	protected override void OnFindTargetTransform()
	{
		// The height is the header plus padding, then each cell and each SurFixObjs entry at 84
		// plus padding, then a final padding. With a header of 100, padding 10, 5 cells and 1
		// fixed object, that is 100 + 10 + 6 × 94 + 10 = 684.
		go.layoutL.NeededCellCount = go.adapter.curChildAdapters.Count;

		grOtherSize = NGUIMath.CalculateRelativeWidgetBounds(GrOtherObjTop.transform, true).size.y;
		Size.y = grOtherSize + go.layoutL.Padding;
		Size.y += (go.layoutL.NeededCellCount + go.layoutL.SurFixObjs.Length) * (84 + go.layoutL.Padding);
		Size.y += go.layoutL.Padding;

		twPadH.to = (int)Size.y;
		twPos.from = new Vector3(MGUI.whl.width * 0.5f, MGUI.whl.height * 0.5f * -1, 0);
	}
}
