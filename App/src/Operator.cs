using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#if FULLY_ARABIC
using ArabicSupport;
#endif

public class Operator : MonoBehaviour
{
	public static float iOSVersion = -1;

	public enum ServerEnums { AHA_Public, AHA_Private }
	public static Operator s;
	public static string WorkPath;
	public string AppVersionName;
	public static bool isOnPC;
	public static bool isOnIOS;
	public ServerEnums ServerEnum;
	public static bool updateNextTime = false;
	public float nextCheckUpdate = 0;

	public GameObject grShopLogin;
	public GameObject buttSwitchToken;
	public KBBox kbBoxUser;
	public KBBox kbBoxPass;

	bool useToken = true;

	public Operator()
	{
		s = this;
	}

	// data interface to out launcher: 
	// 1) server ip
	// 2) local folder to store data                                
	public void RMSStart()
	{
		WorkPath = Application.persistentDataPath;
		if (!Directory.Exists(WorkPath))
		{
			Directory.CreateDirectory(WorkPath);
		}

		string ips = null;

		switch (ServerEnum)
		{
			case ServerEnums.AHA_Public:
				ips = "203.0.113.11";
				break;
			case ServerEnums.AHA_Private:
				ips = "203.0.113.17";
				break;
		}

		// A central server address in the settings ("serverAddress") stands in for the fixed one;
		// runs on one machine set it to 127.0.0.1.
		string serverAddress = PlayerPrefs.GetString("serverAddress");
		if (!string.IsNullOrEmpty(serverAddress))
			ips = serverAddress;

		POS.Business.Shop.Initialize(WorkPath, WorkPath, ips
         , null
        );

	}

	public void ClickedTest()
	{
		Debug.LogError(POS.Business.MenuItem.Count + " | " + POS.Business.Staff.Count + " | " + POS.Business.OrderedItem.Count);
	}

	void Start()
	{

		Application.targetFrameRate = 60;
		isOnIOS = Application.platform == RuntimePlatform.IPhonePlayer ? true : false;
		isOnPC = !((Application.platform == RuntimePlatform.Android) || (Application.platform == RuntimePlatform.IPhonePlayer));

		//reset last currency
		PlayerPrefs.DeleteKey("savedCurrencyIndex");
		Screen.fullScreen = false;

		MGUI.dpi = DisplayMetrics.DensityDPI;

		// determine whether or not to lock device screen orientation to horizontal or vertical on application launch
		//iPhone 5.8 H: 3.1666 D: 6.24881 but only shown with default, else scaled
		bool startHorizontal = true;
		int shortSide = Screen.width > Screen.height ? Screen.height : Screen.width;
		if (MGUI.dpi > 30 && MGUI.dpi < 1000)
		{
			float big = shortSide / MGUI.dpi;

			//7",5.5"=2.5897, 10.1"=4.4483
			//5.5=~2.2xx, 7=~2.58xx, 10.1"=~3.918xx
			if (big > 4) startHorizontal = false;
		}
		Screen.orientation = startHorizontal ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeRight;

		RMSStart();

		CheckUpdate();
	}

	public void CheckUpdate()
	{
		nextCheckUpdate = RealTime.time + 60; //1分 check一次

		if (RMS.Net.RMSApplicationUpdator.UpdateAvailable)
		{
			MGUI.LoadingDone();
			MGUI.UIState = GUIState.PromptUpdate;
			string verCode = Path.GetFileName(RMS.Net.RMSApplicationUpdator.LastUpdatePath).Replace(".apk", string.Empty);
			MGUI.Prompt(false, Localization.Get("str-HasUpdateTitle") + "\n" + verCode, Localization.Get("str-HasUpdateDetailForce"), new string[] { Localization.Get("bt-UpdateNow") }, new MonoBehaviour[] { this }, new string[] { "UpdateNow" });
		}
	}

	public void UpdateNow()
	{
		Debug.LogError(RMS.Net.RMSApplicationUpdator.LastUpdatePath);
		MGUI.Toast(ToastType.Normal, 2f, RMS.Net.RMSApplicationUpdator.LastUpdatePath);
		try
		{
			Application.OpenURL(RMS.Net.RMSApplicationUpdator.LastUpdatePath);
		}
		catch (Exception ex)
		{
			MGUI.Toast(ToastType.Normal, 2f, ex.GetType().Name);
		}

	}

	public static void CancelUpdate()
	{
		StaticGraphicalObject<GO_Prompt>.Hide();
		lock (MGUI._UIStatesList)
		{
			MGUI._UIStatesList.Remove(GUIState.PromptUpdate);
		}
		updateNextTime = true;
	}

	void LateUpdate()
	{
		if (updateNextTime == true) return;
		//check update
		if (nextCheckUpdate > 0 && RealTime.time > nextCheckUpdate)
		{
			CheckUpdate();
		}
	}

	public static void FrameWorkOnLog(string topic, string trace, Shark.Utilities.LogType type, string message)
	{
		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			if (type == Shark.Utilities.LogType.Info)
			{
				UnityEngine.Debug.Log(message);
			}
		}
	}
	void OnApplicationQuit()
	{
		if (POS.Net.Host.Started)
			POS.Business.Shop.Stop();
		System.Diagnostics.Process.GetCurrentProcess().Kill();
	}

	void OnApplicationFocus(bool hasFocus)
	{
		if (!hasFocus && POS.Business.Table.Current != null)
			POS.Business.Table.UnlockASync(POS.Business.Table.Current);
	}

	public void ShowShopLoginInput()
	{
		MGUI.LoadingDone();
		MGUI.UIState = GUIState.ShopLogin;
		bool emrMode = POS.Business.Shop.IsEmergencyModeReady;

		buttSwitchToken.SetActive(emrMode);

		if (useToken && emrMode)
		{
			string activationKey = POS.Business.Shop.GenerateEmergencyModeActivationKey();
			kbBoxUser.strDefault = kbBoxUser.strVal = kbBoxUser.lb.text = kbBoxUser.strDisp = activationKey;
			kbBoxUser.hadInteraction = true;
			kbBoxUser.StringToDATAthenDISPLAY();
			kbBoxUser.GetComponent<BoxCollider>().enabled = false;
		}
		else
		{
			kbBoxUser.strDefault = Localization.Get("slg-inp-User");
			kbBoxUser.lb.text = kbBoxUser.strDisp = kbBoxUser.strDefault;
			kbBoxUser.ReSet();
			kbBoxUser.GetComponent<BoxCollider>().enabled = true;
		}

		kbBoxPass.ReSet();

		MGUI.LoadingDone();
		grShopLogin.SetActive(true);
	}

	public void SwitchToken()
	{
		useToken = !useToken;
		ShowShopLoginInput();
	}

	public void ShopLogin()
	{
		DoShopLogin();
	}

	public static void DoShopLogin()
	{
		string user = s.kbBoxUser.strVal.Replace(" ", string.Empty).Replace("\n", string.Empty);
		string pass = s.kbBoxPass.strVal.Replace(" ", string.Empty).Replace("\n", string.Empty);
		if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
		{
			MGUI.Toast(ToastType.Overide, 2f, Localization.Get("Tst-NoLoginInfo"));         //e.g. 账户or密码不能为空
			return;
		}
		MGUI.UICloseKeyBoard();
		s.grShopLogin.SetActive(false);
		MGUI.Loading(Localization.Get("Ld-LoggingIn"));//e.g. 正在登录...

		if (POS.Business.Shop.IsEmergencyModeReady && s.useToken)
			CBkLoginResult(POS.Business.Shop.ActiveEmergencyMode(user, pass), null);
		else
			POS.Business.Shop.LoginASync(user, pass, CBkLoginResult, null);
	}

	static void CBkLoginResult(bool result, object state)
	{
		Debug.Log("<color=magenta><b>Login result: " + result + "</b></color>");
		if (!result)
		{
			MGUI.Toast(ToastType.Overide, 2f, Localization.Get("Tst-LoginFailed"));        //e.g. 登录错误, 请重试...
			MGUI.Loading(Localization.Get("str-GettingData"));       //e.g. 正在获取資料...
		}
		else
			MGUI.Loading(Localization.Get("Ld-ShopLoggedIn"));     //e.g. 已登录,正在启动...
	}
}
