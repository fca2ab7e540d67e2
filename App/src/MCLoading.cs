/*
 * Each frame, polls the static loading flags in MGUI to show the panel with the current text or to
 * hide it, and clears each flag after acting on it.
 */
using UnityEngine;
using Shark;

public class MCLoading : MonoBehaviour {
	public GameObject grLoading;
	public UILabel lbLoading;

	void Update () {
		if (MGUI.NewLoading && MT.StringNotNull (MGUI.CurLoading)) {
			grLoading.SetActive (true);
			lbLoading.text = MGUI.CurLoading;
			MGUI.NewLoading = false;
		}
		// Checked after the show request, so both flags set in the same frame leave the panel
		// hidden.
		if (MGUI.StopLoading) {
			grLoading.SetActive (false);
			lbLoading.text = string.Empty;
			MGUI.StopLoading = false;
		}
	}
}
