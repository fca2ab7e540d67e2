/*
 * Sends its configured string to the PIN pad when clicked, if one is assigned.
 */
using UnityEngine;

public class StaffPinPad : MonoBehaviour {

	public GO_StaffPinPad goPinPad;
	public string strVal;

	void OnClick (){
		if (goPinPad != null){
			goPinPad.PinInput(strVal);
		}
	}
}
