/*
 * Plays a guide answer animation stretched over the whole screen widget, steps through localized
 * label keys and reports completion to the owning guide.
 */
using UnityEngine;

public class GuideAnswearPrefab : MonoBehaviour {

	public UIWidget wg;
	public GO_Guides goGuide;
	public UILabel lb;
	public int lbKeyIndex;
	public string[] lbKeys;

	public void Start (){
		wg.SetAnchor(MGUI.whl.transform);
		wg.topAnchor.absolute = wg.bottomAnchor.absolute = wg.leftAnchor.absolute = wg.rightAnchor.absolute = 0;
		this.GetComponent<Animation>().Play();
	}

	public void NextLabel (){
		// Once the index passes the last key the text stays unchanged, but the index still
		// advances and the label animation replays.
		if (lbKeyIndex <= lbKeys.Length - 1)
			lb.text = Localization.Get(lbKeys[lbKeyIndex]);
		lbKeyIndex++;
		lb.GetComponent<Animation>().Play();
	}

	public void PauseAnim (){
		// Time.timeScale is global, so this freezes every scaled-time animation in the game, not
		// just this one.
		Time.timeScale = 0f;
	}

	public void ResumeAnim (){
		Time.timeScale = 1f;
	}

	public void DoneShowAnswear (){
		if (goGuide != null)
			goGuide.DoneShowAnswear();
		else
			Debug.LogWarning("goGuide == null");
	}
}
