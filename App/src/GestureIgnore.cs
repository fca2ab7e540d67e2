/*
 * Marks the current swipe as ignored by GestureManager whenever this object is dragged.
 */
using UnityEngine;

public class GestureIgnore : MonoBehaviour {
	
	void OnDrag (Vector2 delta){
		GestureManager.IgnoreThisSwipe = true;
	}
}
