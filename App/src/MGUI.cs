/*
 * Coordinates the UI: it keeps a history of GUI states, reacts to view-change and data-update
 * events from UIOperator, and drives back navigation, prompts, toasts and loading messages. Other
 * code asks for actions through static request flags (UIGoBack, UICloseKeyBoard, UICloseSearch) or
 * by setting current values (CurPrompt, CurToast, CurLoading). LateUpdate carries out the flagged
 * requests and shows a pending prompt once per frame. Every access to the state list in this class
 * is made under a lock. UIState reads or pushes the newest entry, and DoGoBack hides the current
 * view and pops its entry, except ViewT. MCheck checks staff permissions and prompts when it
 * refuses, and MyColors copies inspector colors into MC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POS.UI;
using POS.Business;
using RMS.Common;
using RMS.Data;
using Shark;
using UnityEngine;

public class MGUI : MonoBehaviour
{
	public static MGUI s;
	public List<GameObject> allViews = new List<GameObject>();
	public GraphicalObject[] allGraphicalObjects;

	public UILabel lbVersionA, lbVersionB, lbVersionC;
	/// <summary>
	/// It is static, so the UIOperator handlers are subscribed once per process even if Start runs
	/// on another MGUI instance. The OnAlert handler keeps targeting the first instance.
	/// </summary>
	static bool setupEvent = false;

	public static bool debugTxtExist = false;
	public static ulong TrashTableID = 0;
	public static float EndTransitionAt = 0;
	public static bool UIStateChanged;
	/// <summary>
	/// Holds the state history, newest last; the last entry is the current state. The UIState
	/// setter never pushes the same state twice in a row, but a state can still appear again
	/// further down, and DoGoBackCallBack collapses such repeats.
	/// </summary>
	public static List<GUIState> _UIStatesList = new List<GUIState>();
	/// <summary>
	/// Holds the previously active view, null until the first view change. It is used to switch off
	/// updates on that view and to detect leaving the PIN pad.
	/// </summary>
	private UIViews? _lastView;
	public static Order CurOrder;
	public static bool InTransition;
	public UIWidget whole;
	public static UIWidget whl;
	public static float dpi = 1;
	public static TextureFormat TextureFormat;
	public UIRoot uiRoot;
	public static UIRoot sUIRoot;
	public MyColors myColors;
	int LastWW;

	public GameObject[] allPages;

	/// <summary>
	/// Maps each initialization message to a localization key used in ViewDataUpdated. Any message
	/// UIOperator reports must have an entry here, or that lookup throws. The static instance is
	/// set at construction, before Start runs.
	/// </summary>
	public MGUI()
	{
		InitIMLU[UIInitializationMessages.LoggingIn] = "Ld-LoggingIn";
		InitIMLU[UIInitializationMessages.StartWorking] = "Ld-StartWorking";
		InitIMLU[UIInitializationMessages.Waiting] = "...";
		InitIMLU[UIInitializationMessages.WaitingForHost] = "Ld-WaitingForHost";
		InitIMLU[UIInitializationMessages.Initializing] = "Ld-Initializing";
		InitIMLU[UIInitializationMessages.SynchronizingWithHost] = "Ld-SynchronizingDataWithHost";
		InitIMLU[UIInitializationMessages.SynchronizingWithServer] = "Ld-SynchronizingDataWithServer";
		s = this;
	}

	public GameObject buttShowShopLogin;

	Dictionary<UIInitializationMessages, string> InitIMLU = new Dictionary<UIInitializationMessages, string>();

	public UnityEngine.Camera uiCam, bgCam;
	public void Start()
	{
		myColors.Init();
		lbVersionC.text = lbVersionB.text = lbVersionA.text = Operator.s.AppVersionName;
		whl = whole;
		sUIRoot = uiRoot;
		bgCam.gameObject.SetActive(false);
		if(Operator.isOnIOS)
		{
			Operator.iOSVersion = -1;
			// Strips the prefix so that the string starts with the major version number.
			var o = UnityEngine.SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
			// Only the part before the first dot is parsed, so "10.3" reads as 10. If parsing fails, TryParse
			// writes 0, and the status bar split below is skipped.
			float.TryParse(o.Split('.')[0], out Operator.iOSVersion);
			Debug.Log("iOSVersion" + Operator.iOSVersion);
			var statusBarPixelSize = DisplayMetrics.StatusBarHeight;
			// On iOS 7 and later, the UI camera gets the screen minus the status bar, and the
			// background camera gets the strip above it. For example, a 2048-pixel screen with a
			// 40-pixel bar gives the UI y 0 to 2008 and the background 2008 to 2048.
			if(Operator.iOSVersion >= 7f)
			{
				bgCam.gameObject.SetActive(true);
				uiCam.pixelRect = new Rect(0, 0, Screen.width, Screen.height - statusBarPixelSize);
				bgCam.pixelRect = new Rect(0, Screen.height - statusBarPixelSize, Screen.width, statusBarPixelSize);
			}
		}

		LastWW = Screen.width;
		// Views and graphical objects are initialized before UIState becomes Inited. Until then,
		// CheckResolutionChange does nothing.
		for(int i = 0; i < allViews.Count; i++)
			allViews[i].SendMessage("Init", SendMessageOptions.DontRequireReceiver);
		for(int i = 0; i < allGraphicalObjects.Length; i++)
			allGraphicalObjects[i].Init();

		if(Application.platform == RuntimePlatform.Android)
			TextureFormat = TextureFormat.ETC_RGB4;
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
			TextureFormat = TextureFormat.PVRTC_RGB4;
		else
			TextureFormat = TextureFormat.RGB24;

		UIState = GUIState.Inited;
		if(!setupEvent)
		{
			setupEvent = true;
			UIOperator.OnActiveViewChanged += ActiveViewChanged;
			UIOperator.OnViewDataUpdated += ViewDataUpdated;
			UIOperator.OnToast += (msg, dur) => MGUI.Toast(ToastType.Overide, dur, msg);
			// An alert reuses the prompt, with a single OK button whose target is AcknowledgeAlert
			// on this instance.
			UIOperator.OnAlert += (msg) => MGUI.Prompt(false, string.Empty, msg, new[] { "OK" }, new[] { this }, new[] { "AcknowledgeAlert" });
		}

		// A debug.txt file in the application's base directory turns on LG.db logging and shows a
		// "debug" toast at startup.
		var sDebugFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "debug.txt");
		debugTxtExist = System.IO.File.Exists(sDebugFile);
		if(debugTxtExist)
			MGUI.Toast("debug");

		LG.l(sDebugFile);
	}

	/// <summary>
	/// Any view other than Initialization ends the loading screen. Leaving the PIN pad shows a "PIN
	/// OK" toast, and the action view is shown only while the PIN pad is active.
	/// </summary>
	private void ActiveViewChanged()
	{
		LG.db("active view changed: " + UIOperator.ActiveView);
		if(UIOperator.ActiveView != UIViews.Initialization)
			LoadingDone();

		if(_lastView == UIViews.PinPad && UIOperator.ActiveView != UIViews.PinPad)
			Toast("PIN OK");
		if(UIOperator.ActiveView != UIViews.PinPad)
			StaticGraphicalObject<GO_Action>.Hide();

		switch (UIOperator.ActiveView)
		{
		case UIViews.PinPad:
			StaticGraphicalObject<GO_Action>.Show();
			break;
		case UIViews.Messages:
			GO_Bar.DataUpdated();
			break;
		case UIViews.Tables:
			// The separators are taken from the currency format each time the tables view becomes
			// active, so number entry follows the current settings.
			KBInput.sepeDec = GlobalSettings.NumberFormat.CurrencyDecimalSeparator;
			KBInput.sepeGr = GlobalSettings.NumberFormat.CurrencyGroupSeparator;
			break;
		}

		// Disable update on previous view
		if (_lastView.HasValue)
			UIOperator.SetUpdatable(_lastView.Value, false);

		// Enable update on new view
		_lastView = UIOperator.ActiveView;
		UIOperator.SetUpdatable(UIOperator.ActiveView, true);
	}

	/// <summary>
	/// Every update is logged at error level whether or not debug.txt exists. LG.db repeats the
	/// message for every view except Messages, which gets its own line with the ordered-item count.
	/// </summary>
	private void ViewDataUpdated(UIViews view)
	{
		Debug.LogError(string.Format("Data Updated : {0}\n\n", view));
		if (view != UIViews.Messages)
			LG.db(string.Format("Data Updated : {0}\n\n", view));
		switch (view)
		{
		case UIViews.Initialization:
			buttShowShopLogin.SetActive(UIOperator.IsShopLoginUIAccessible);
			if(!UIOperator.IsShopLoginUIAccessible)
				HideShopLogin();
			Loading(Localization.Get(InitIMLU[UIOperator.InitializationMessage]));
			break;
		case UIViews.PinPad:
			GO_Action.DataUpdated();
			break;
		case UIViews.Messages:
			LG.db(string.Format("Data Updated : {0}  oi: {1}\n\n", view, BusinessEntity<OrderedItem, OrderedItemData>.Count));
			GO_Bar.DataUpdated();
			break;
		case UIViews.MenuItems:
			ViewMenu.DoBindData();
			break;
		case UIViews.Tables:
			MCView<Table, ViewTable>.s.BindData();
			break;
		}
	}

	public static GUIState UIStateEarlier
	{
		// Returns the state below the newest one. With a single entry it returns that entry, and
		// with none it returns UnInit. For example, [Inited, ViewT, ViewM] gives ViewT.
		get { lock(_UIStatesList) return _UIStatesList.Count > 1 ? 
					_UIStatesList[_UIStatesList.Count - 2] : (_UIStatesList.Count > 0 ? _UIStatesList[_UIStatesList.Count - 1] : GUIState.UnInit);}
	}

	public static GUIState UIState
	{
		get 
		{ 
			lock(_UIStatesList) 
				return _UIStatesList.Count > 0 ? _UIStatesList.Last() : GUIState.UnInit;
		}
		set
		{
			lock(_UIStatesList)
			{
				// Pushes only when the list is empty or the newest entry differs. It also raises
				// UIStateChanged, so the next LateUpdate refreshes the back button.
				if(_UIStatesList.Count < 1 || _UIStatesList.Last() != value)
				{
					_UIStatesList.Add(value);
					UIStateChanged = true;
				}
			}
		}
	}
	/// <summary>
	/// These request flags can be set from anywhere. LateUpdate consumes each one by running the
	/// matching Do method and then clearing the flag.
	/// </summary>
	public static bool WatingGoBack = false;
	private static bool WatingGoBackCallBack = false;
	private static bool WatingCloseKeyBoard = false;
	private static bool WatingCloseSearch = false;
	public static void UIGoBack(){ WatingGoBack = true; }
	public static void UIGoBackCallBack(){ WatingGoBackCallBack = true; }
	public static void UICloseKeyBoard() { WatingCloseKeyBoard = true; }
	/// <summary>
	/// If the search panel is visible, it is hidden as well, so the keyboard and search close
	/// together.
	/// </summary>
	private static void DoCloseKeyBoard()
	{
		KBInput.s.CloseKeyBoard();
		if(SearchVisible)
		{
			InTransition = false;
			DoCloseSearch();
		}
	}
	public static void UICloseSearch() { WatingCloseSearch = true; }
	private static void DoCloseSearch()
	{
		KBSearch.s.Hide();
	}
	
	public static bool WideScreen { get { return whl.width > 1125; }}
	public GameObject[] kickedOutObjsToHide;
	public static List<GameObject> kickedOutHiddenObjs = new List<GameObject>();

	void LateUpdate()
	{		
		// Each frame runs in a fixed order: state update, resolution check, then go back (also on
		// Escape key-up), the go-back callback, close keyboard and close search. A UIGoBack raised
		// by DoGoBackCallBack runs on the next frame, because the go-back check has already
		// passed.
		UIOperator.UpdateStates();
		
		CheckResolutionChange();

		if(WatingGoBack || Input.GetKeyUp(KeyCode.Escape))
		{
			DoGoBack();
			WatingGoBack = false;
		}
		if(WatingGoBackCallBack)
		{
			DoGoBackCallBack();
			WatingGoBackCallBack = false;
		}
		if(WatingCloseKeyBoard)
		{
			DoCloseKeyBoard();			
			WatingCloseKeyBoard = false;
		}
		if(WatingCloseSearch)
		{
			DoCloseSearch();			
			WatingCloseSearch = false;
		}
		if(UIStateChanged)
		{
			// The back button is hidden on the tables view, which DoGoBack never pops, and while
			// the menu is locked.
			buttGoBack.SetActive(MGUI.UIState != GUIState.ViewT && !ViewMenu.locked);
			if(MGUI.UIState == GUIState.ViewM || MGUI.UIState == GUIState.ViewGrM)
				if(ViewMenu.locked)
					buttGoBack.SetActive(false);
			UIStateChanged = false;
		}
		// InTransition also clears by itself once real time passes EndTransitionAt.
		if((InTransition && RealTime.time > EndTransitionAt))
			InTransition = false;

		// While CurPrompt is non-null, the prompt view is shown again whenever it is hidden or
		// only initialized.
		if(CurPrompt != null)
			if(StaticGraphicalObject<GO_Prompt>.vState == ViewState.Hidden || StaticGraphicalObject<GO_Prompt>.vState == ViewState.Initialized)
				StaticGraphicalObject<GO_Prompt>.Show();
	}

	private void CheckResolutionChange()
	{
		// Nothing happens before whl is set or before any state exists. After that, a width change
		// is broadcast as ResolutionChanged to pages and graphical objects, and each receiver is
		// optional.
		if(whl == null || UIState == GUIState.UnInit) return;
		if(whl.width == LastWW) return;
		LastWW = whl.width;
		for(int i = 0; i < allPages.Length; i++)
			allPages[i].SendMessage("ResolutionChanged", SendMessageOptions.DontRequireReceiver);
		for(int i = 0; i < allGraphicalObjects.Length; i++)
			allGraphicalObjects[i].SendMessage("ResolutionChanged", SendMessageOptions.DontRequireReceiver);
	}

	public static void HideShopLogin()
	{
		// Removes the first ShopLogin entry wherever it sits in the history, not only when it is
		// the newest.
		Operator.s.grShopLogin.SetActive(false);
		lock(_UIStatesList)
			_UIStatesList.Remove(GUIState.ShopLogin);
	}

	public static void GoBack() { s.DoGoBack(); }
	public static bool BackUntilTable = false;
	public void DoGoBack()
	{
		// The keyboard and search are closed on every back request, even when the rest is refused
		// afterwards because the menu is locked or a transition is running.
		if(KeyBoardVisible)
		{
			InTransition = false;
			DoCloseKeyBoard();
		}
		if(SearchVisible)
		{
			InTransition = false;
			DoCloseSearch();
		}
		if(UIState == GUIState.ViewM && ViewMenu.locked)
		{
			InTransition = false;
			return;
		}
		// Only one back step runs at a time. Cases that finish at once clear InTransition; the
		// others leave it set until DoGoBackCallBack runs or EndTransitionAt passes.
		if(InTransition)
		{
			Debug.LogWarning("<color=orange><b>InTransition, cannot go back</b></color>\n");
			return;
		}
		else
			InTransition = true;

		switch(UIState)
		{
		case GUIState.GuideQuestions:
			StaticGraphicalObject<GO_Guides>.Hide();
			InTransition = false;
			break;
		// The returning cases (PromptUpdate, Prompt, ViewA without staff, ViewOrder and
		// ViewOrderSum) skip the pop at the end, so their state entry stays in the history.
		// PromptUpdate also leaves InTransition set.
		case GUIState.PromptUpdate:
			Operator.CancelUpdate();
			return;
		case GUIState.Prompt:
			StaticGraphicalObject<GO_Prompt>.Hide();
			InTransition = false;
			return;
		case GUIState.ViewA:
			// Without a logged-in staff member, the action view stays open. The not-logged-in
			// toast is skipped once if GO_Action.skipAlert is set, and the flag is then reset.
			if(Staff.Current == null)
			{
				if(!GO_Action.skipAlert)
					Toast(ToastType.Overide, 1, Localization.Get("Tst-NotLoggedIn"));
				GO_Action.skipAlert = false;
				InTransition = false;				
				return;
			}
			StaticGraphicalObject<GO_Action>.Hide();
			break;
		case GUIState.ViewAPinPad:
			
			StaticGraphicalObject<GO_StaffPinPad>.Hide();
			InTransition = false;
			break;
		case GUIState.ViewOrder:
			// If the menu is in the history and a menu search is active, the table search text and
			// the menu search are both reset before the order view is left.
			var doBackToMenu = false;
			lock(_UIStatesList)
				doBackToMenu = _UIStatesList.Contains(GUIState.ViewM);

			if(doBackToMenu && !string.IsNullOrEmpty(ViewMenu.curSearch))
			{
				ViewTable.curSearch = string.Empty;
				ViewMenu.DoSearchReset(null);
			}
			GO_TableOrder.TryToHide();
			if(ShowMenuGroupsWithMenu)
				StaticGraphicalObject<GO_MenuGroups>.Hide();
			InTransition = false;
			return;
		case GUIState.ViewOrderSum:
			GO_TableOrder.CloseOrderSum();
			InTransition = false;
			return;
		case GUIState.ViewM:
			MCView<MenuItem, ViewMenu>.Hide();
			MCView<Table, ViewTable>.Show();
			break;
		case GUIState.ViewGrT:
			StaticGraphicalObject<GO_TableGroups>.Hide();
			break;
		case GUIState.ViewGrM:
			StaticGraphicalObject<GO_MenuGroups>.Hide();
			break;
		case GUIState.ViewGrP:
			StaticGraphicalObject<GO_PrintGroups>.Hide();
			break;
		case GUIState.EditorItem:
			StaticGraphicalObject<GO_EditorItem>.Hide();
			break;
		case GUIState.EditorOrder:
			StaticGraphicalObject<GO_EditorOrder>.Hide();
			break;
		case GUIState.ViewCheckOut:
			StaticGraphicalObject<GO_CheckOut>.Hide();
			break;
		case GUIState.ShopLogOut:
			StaticGraphicalObject<GO_ShopLogOut>.Hide();
			break;
		case GUIState.Weighting:
			StaticGraphicalObject<GO_Weighting>.Hide();
			break;
		case GUIState.ViewFODates:
			StaticGraphicalObject<GO_FinishedDatesOrders>.Hide();
			break;
		case GUIState.ViewFO:
			GO_FinishedDatesOrders.HideFO();
			InTransition = false;
			break;
		case GUIState.ViewFOSum:
			StaticGraphicalObject<GO_FinishedOrderSum>.Hide();
			InTransition = false;
			break;
		case GUIState.ViewMenuItemDetail:
			StaticGraphicalObject<GO_MenuItemDetail>.Hide();
			InTransition = false;
			break;
		case GUIState.ViewSettings:
			StaticGraphicalObject<GO_AppSettings>.Hide();
			break;
		case GUIState.TableOpChossing:
			TransitionTableOperations.HideTableOpChosing();
			break;
		case GUIState.TableOpSplitting:
			TransitionTableOperations.HideTableSplitting();
			break;
		default:
			break;
		}

		// Pops the newest state unless it is ViewT, so going back from the tables view leaves the
		// history unchanged.
		lock(_UIStatesList)
		{
			if(_UIStatesList.Count > 0 && _UIStatesList.Last() != GUIState.ViewT)
				_UIStatesList.RemoveAt(_UIStatesList.Count - 1);
		}
		
		UIStateChanged = true;
	}

	/// <summary>
	/// Ends the transition. While BackUntilTable is set, it queues another back step until the
	/// state is ViewT, then clears the flag. Finally it removes repeated states and keeps the first
	/// occurrence of each in order: for example, [ViewT, ViewM, ViewT, ViewOrder] becomes [ViewT,
	/// ViewM, ViewOrder].
	/// </summary>
	public void DoGoBackCallBack()
	{
		InTransition = false;
		if(BackUntilTable)
		{
			if(UIState != GUIState.ViewT)
				UIGoBack();
			else
				BackUntilTable = false;
		}
		var toRemove = new List<GUIState>();
		lock(_UIStatesList)
		{
			var temp = _UIStatesList.Distinct().ToArray();
			_UIStatesList.Clear();
			_UIStatesList.AddRange(temp);
		}
	}
	/// <summary>
	/// Only replaces CurPrompt and raises NewPrompt, so a second call before the prompt is
	/// displayed replaces the first one.
	/// </summary>
	public static void Prompt(string gMessage, string gDetail) 
	{
		NewPrompt = true; 
		CurPrompt = new Adapter_Prompt(gMessage, gDetail); 
	}
	public static void Prompt(bool gHasCancel, string gMessage, string gDetail, string[] gButtTitles, MonoBehaviour[] gTargets, string[] gMethods) 
	{
		NewPrompt = true; 
		CurPrompt = new Adapter_Prompt(gHasCancel, gMessage, gDetail, gButtTitles, gTargets, gMethods); 
	}
	/// <summary>
	/// A null object, or one whose ToString returns null, is shown as "?", as an Overide toast with
	/// duration 2.
	/// </summary>
	public static void Toast(object obj)
	{
		Toast(ToastType.Overide, 2, (obj == null ? null : obj.ToString()) ?? "?");
	}
	public static void Toast(ToastType gType, float gDuration, string gMessage) 
	{	
		NewToast = true; 
		CurToast = new AToast(gType, gDuration, gMessage); 
	}
	/// <summary>
	/// The OK of an alert prompt: the alert needs no answer, and the prompt cell closes the prompt.
	/// </summary>
	public void AcknowledgeAlert()
	{
	}
	/// <summary>
	/// Replaces the toast with an empty one of zero duration, without raising NewToast.
	/// </summary>
	public static void ClearToast() 
	{	
		 CurToast = new AToast(ToastType.Overide, 0, string.Empty); 
	}
	public static void Loading(string gMessage)
	{
		NewLoading = true;
		CurLoading = gMessage;
	}
	public static void LoadingDone()
	{
		StopLoading = true;
	}
	public static void LogWarning(string message)
	{
		Debug.LogWarning("<color=magenta><b> #####> " + message + "</b></color>");
	}
	
	public static bool NewPrompt = false, NewToast = false, NewLoading = false, StopLoading = false;
	public static string CurLoading;

	/// <summary>
	/// HasMouse and HasTouch become true on the first mouse button or touch and are never reset
	/// here. The arrow keys page both the table and menu grids and lock or unlock the menu.
	/// </summary>
	void FixedUpdate()
	{
		if(!HasMouse)
			if(Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) || Input.GetMouseButton(3) || Input.GetMouseButton(4))
				HasMouse = true;
		if(!HasTouch && Input.touchCount > 0)
			HasTouch = true;

		if(Input.GetKeyUp(KeyCode.RightArrow))
		{
			MCPage<Table, ViewTable>.DoMoveNextPage();
			MCPage<MenuItem, ViewMenu>.DoMoveNextPage();
		}
		if(Input.GetKeyUp(KeyCode.LeftArrow))
		{
			MCPage<Table, ViewTable>.DoMovePrevPage();
			MCPage<MenuItem, ViewMenu>.DoMovePrevPage();
		}
		if(Input.GetKeyUp(KeyCode.UpArrow))
		{
			ViewMenu.LockMenu();
		}
		if(Input.GetKeyUp(KeyCode.DownArrow))
		{
			ViewMenu.UnLockMenu();
		}
	}
	public static bool KeyBoardVisible
	{
		get { if(ObjGrKeyBoard != null && ObjGrKeyBoard.activeSelf) return true; return false; }
	}
	public static bool SearchVisible
	{
		// The search counts as visible while its group sits below half the height of the whole
		// widget. For example, a height of 1536 means y under 768.
		get { if(ObjGrSearch != null && ObjGrSearch.transform.localPosition.y < whl.height * 0.5f) return true; return false; }
	}
	public GameObject buttGoBack; 
	public static bool HasMouse = false, HasTouch = false;
	public static bool OpenMenuAndTableOrderAfter =false;
	public static GameObject ObjGrKeyBoard, ObjGrSearch;
	/// <summary>
	/// Builds rich text; for example, [Inited, ViewT] gives "state: \Inited\ViewT" in magenta bold.
	/// </summary>
	public static string StrPrintUIState
	{get{ string str = "state: ";
		lock(_UIStatesList) 
			str += string.Join(string.Empty, _UIStatesList.Select(i => "\\" + i).ToArray());
		return "<color=magenta><b>" + str + "</b></color>\n";
		}
	}
	public static bool DevMode
	{
		get;
		set;
	}
	public static Adapter_Prompt CurPrompt;
	public static AToast CurToast;
	public static bool WasKickedOut;

	/// <summary>
	/// Hides only the listed objects that are currently active and remembers exactly those, so
	/// KickedOutRestore reactivates only what was visible. It also unfreezes the table order,
	/// destroys the guide answer object and logs out the current staff member.
	/// </summary>
	public void KickedOutHiding()
	{
		GO_TableOrder.TimeToBackToTableView = 0;
		StaticGraphicalObject<GO_TableOrder>.Freze(false);
		kickedOutHiddenObjs.Clear();
		for(int i = 0; i < kickedOutObjsToHide.Length; i++)
			if(kickedOutObjsToHide[i].activeSelf)
			{
				kickedOutObjsToHide[i].SetActive(false);
				kickedOutHiddenObjs.Add(kickedOutObjsToHide[i]);
			}
		if(GO_Guides.answearObj != null)
		{
			Destroy(GO_Guides.answearObj);
			StaticGraphicalObject<GO_Guides>.Hide();
		}
		if(Staff.Current != null)
			Staff.Current.Logout();
	}

	public static bool ShowMenuGroupsWithMenu = false;

	/// <summary>
	/// With goToBar, the remembered objects are discarded and the bar is refreshed. Otherwise they
	/// are reactivated and BackUntilTable is set, so DoGoBackCallBack keeps queuing back steps
	/// until ViewT.
	/// </summary>
	public static void KickedOutRestore(bool goToBar)
	{
		if(goToBar)
		{
			kickedOutHiddenObjs.Clear();
			WasKickedOut = false;
			GO_TableOrder.TimeToBackToTableView = 0;
			GO_Bar.DataUpdated();
		}
		else
		{

			for(int i = 0; i < kickedOutHiddenObjs.Count; i++)
				kickedOutHiddenObjs[i].SetActive(true);
			kickedOutHiddenObjs.Clear();
			WasKickedOut = false;
			BackUntilTable = true;
			UIGoBack();
		}
	}
}

public class MCheck
{
	public MCheck()
	{
		
	}
	/// <summary>
	/// Returns false without a prompt when no staff member is logged in. When Staff.Current.IsAny
	/// is false, it prompts and returns false. A name containing commas, as a combined flags value
	/// formats, is localized part by part: for example, "OrderEdit, OrderDelete" becomes the two
	/// localized names joined by ", " with a trailing space.
	/// </summary>
	public static bool Permission(StaffPermissions gPerm)
	{
		if(Staff.Current == null)
			return false;
		if(!Staff.Current.IsAny(gPerm))
		{
			var s = gPerm.ToString();
			var haveCommaInside = false;
			if(s.Contains(","))
			{
				var SEparated = s.Split(","[0]);
				s = string.Empty;
				for(int i = 0; i < SEparated.Length; i++)
					s += Localization.Get(SEparated[i].Trim()) + (i < SEparated.Length - 1 ? ", " : " ");
				haveCommaInside = true;
			}
			MGUI.Prompt(Localization.Get("CantDo"), Localization.Get("str-Staff") + " " + Staff.Current.Name + Localization.Get("CantPerm") + "\n" + (haveCommaInside ? s : Localization.Get(s)));
			return false;
		}
		return true;
	}
	
	public static bool CanCheckOut
	{
		get
		{
			if(!Permission(StaffPermissions.PaymentsManagement))
				return false;
			if(Configuration.UseBartenderMode && !MT.OrderDoneProcessing(MGUI.CurOrder))
			{
				MGUI.Prompt(Localization.Get("CantDo"), Localization.Get("CantCheckOutUnServed"));
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// A null order fails without a prompt. Online orders need OrderManagement, while other orders
	/// are checked against the combined OrderEdit | OrderDelete value.
	/// </summary>
	public static bool CanDelete
	{
		get
		{
			if(MGUI.CurOrder == null)
				return false;
			if(MGUI.CurOrder.IsOnline && !Permission(StaffPermissions.OrderManagement))
				return false;
			if(!MGUI.CurOrder.IsOnline && !Permission(StaffPermissions.OrderEdit | StaffPermissions.OrderDelete))
				return false;
			return true;
		}
	}
	
	public static bool CanEditOrder
	{
		get
		{
			if(!Permission(StaffPermissions.OrderEdit))
				return false;
			if(MGUI.CurOrder == null || MGUI.CurOrder.IsDelivering)
			{
				MGUI.Prompt(Localization.Get("CantDo"), Localization.Get("CantEditDelivered"));
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// Unlike CanEditOrder, this passes when there is no current order; only an order being
	/// delivered is refused.
	/// </summary>
	public static bool CanEditItem
	{
		get
		{
			if(!Permission(StaffPermissions.OrderEdit))
				return false;
			if(MGUI.CurOrder != null && MGUI.CurOrder.IsDelivering)
			{
				MGUI.Prompt(Localization.Get("CantDo"), Localization.Get("CantEditDelivered"));
				return false;
			}
			return true;
		}
	}
}
/// <summary>
/// Init copies the inspector colors into MC, and MGUI.Start calls it before anything else.
/// </summary>
public class MyColors : MonoBehaviour
{
	public Color JalmezaOrange;
	public Color Green;
	public Color Cyan;
	public Color Purple;
	public Color Red;

	public void Init()
	{
		MC.JalmezaOrange = JalmezaOrange;
		MC.Green = Green;
		MC.Cyan = Cyan;
		MC.Purple = Purple;
		MC.Red = Red;
	}
}
