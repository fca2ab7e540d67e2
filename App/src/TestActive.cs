/*
 * Debug component that logs colored rich-text warnings with the object's name and MGUI.UIState
 * when it is enabled, disabled or clicked, each only if its matching flag is set.
 */
using UnityEngine;

public class TestActive : MonoBehaviour {
	
	public bool testEnable;
	public bool testDisable;
	public bool testClick;
	
	void OnEnable()
	{
		if (testEnable)
			Debug.LogWarning("<color=green><b> ### Enabled: "+gameObject.name+"</b></color>\n"+MGUI.UIState);
	}
	
	void OnDisable()
	{
		if (testDisable)
			Debug.LogWarning("<color=red><b> ### Disable: "+gameObject.name+"</b></color>\n"+MGUI.UIState);
	}
	
	void OnClick (){
		if (testClick)
			Debug.LogWarning("<color=yellow><b> ### Click: "+gameObject.name+"</b></color>\n"+MGUI.UIState);
	}
}
