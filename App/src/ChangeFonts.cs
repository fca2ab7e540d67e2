/*
 * Holds small, medium and large font references and fetches this object's UILabel.
 */
using UnityEngine;

public class ChangeFonts : MonoBehaviour {
	
	public UIFont fontSmall;
	public UIFont fontMed;
	public UIFont fontBig;
	
	public void DoChange (){
		UILabel lb = gameObject.GetComponent<UILabel>();
	}
}
