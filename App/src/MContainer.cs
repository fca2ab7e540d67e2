/*
 * Base for UI containers that run OnReArrange a few frames after a request; repeated requests
 * restart the countdown, so they collapse into one call.
 */
using UnityEngine;

public abstract class MContainer : MonoBehaviour {

	public bool rootRearrange;

	void OnEnable(){
		if (rootRearrange) {
			ReArrange ();
		}
	}
	
	protected abstract void OnReArrange();
	
	private int delay = 2;
	
	public void ReArrange(){
		delay = 4;
	}
	public void ReArrangeRootOnly(){
		if (rootRearrange) {
			delay = 4;
		}
	}
	
	public UIWidget wg{
		get{
			return gameObject.GetComponent<UIWidget>();
		}
	}
	
	// Check if orientation is portrait
	public bool wgPortrait{
		get{
			if (wg.width > wg.height){
				return false;
			}
			return true;
		}
	}

	void Update (){
		// Example: ReArrange sets delay to 4, and four Updates bring it to 0 and call OnReArrange.
		// The fifth leaves it at -1, where it stays.
		if (delay > -1){
			delay--;
			
			// Action
			if (delay == 0){
				OnReArrange();
			}
		}
	}
}
