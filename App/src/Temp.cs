/*
 * Component with empty Start and Update methods.
 */
using UnityEngine;

public class Temp : MonoBehaviour {
	
	void Start (){

	}
	
	void Update (){
	}
}
