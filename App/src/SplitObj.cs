/*
 * Shows one SplitItem row on one side of a two-table split view. RefreshDisplay lays the row out
 * for a width and side, then fills in the text; it hides the row when there is no data or the
 * quantity is zero. The width and side are stored, so OnEnable can lay the row out again while
 * needRefresh is set. A click moves one unit and MoveAll moves all of them, both through
 * transTableOperations.
 */
using UnityEngine;

using RMS.Data;
using POS.Business;

public class SplitObj : MonoBehaviour {
	public TransitionTableOperations transTableOperations;

	public UIWidget wg, bg;
	public UILabel lb, lbDetail;
	[HideInInspector]
	public SplitItem data;
	public bool needRefresh;
	int newSizeX;
	bool isTableA = false;

	void OnEnable () {
		if (needRefresh) {
			RefreshDisplay (newSizeX, isTableA);
		}
	}

	public Transform buttMoveAll, buttMoveOne;
	public void RefreshDisplay (int gNewSizeX, bool gIsTableA) {
		if (data != null) {
			gameObject.SetActive(true);
			// A width of 0 hides the move buttons and skips the layout, keeping the stored width
			// and side.
			if (gNewSizeX == 0) {
				buttMoveAll.gameObject.SetActive(false);
				buttMoveOne.gameObject.SetActive(false);
			} else {
				buttMoveAll.gameObject.SetActive(true);
				buttMoveOne.gameObject.SetActive(true);
				newSizeX = gNewSizeX;
				isTableA = gIsTableA;
				wg.width = bg.width = newSizeX-20;
				// Example: a width of 600 gives a 580 background, a 270 name label and a 90 detail
				// label.
				lb.width = (int)(newSizeX*0.65f - 120);
				lbDetail.width = (int)(newSizeX*0.35f - 120);

				// Table A mirrors the layout: the name is on the left, the detail on the right,
				// and both buttons are turned 180 degrees.
				if (isTableA) {
					lb.pivot = UIWidget.Pivot.Left;
					lbDetail.pivot = UIWidget.Pivot.Right;
					lb.alignment = NGUIText.Alignment.Left;
					lbDetail.alignment = NGUIText.Alignment.Right;

					buttMoveAll.localPosition = new Vector3( newSizeX*-0.5f + 35, 0, 0 );
					buttMoveOne.localPosition = new Vector3( newSizeX*0.5f - 35, 0, 0 );
					buttMoveAll.localEulerAngles = buttMoveOne.localEulerAngles = new Vector3(0, 0, 180);
					lb.transform.localPosition = new Vector3( newSizeX*-0.5f + 60, 0, 0 );
					lbDetail.transform.localPosition = new Vector3( newSizeX*0.5f - 60, 0, 0 );
				} else {
					lb.pivot = UIWidget.Pivot.Right;
					lbDetail.pivot = UIWidget.Pivot.Left;
					lb.alignment = NGUIText.Alignment.Right;
					lbDetail.alignment = NGUIText.Alignment.Left;
					
					buttMoveAll.localPosition = new Vector3( newSizeX*0.5f - 35, 0, 0 );
					buttMoveOne.localPosition = new Vector3( newSizeX*-0.5f + 35, 0, 0 );
					buttMoveAll.localEulerAngles = buttMoveOne.localEulerAngles = Vector3.zero;
					lb.transform.localPosition = new Vector3( newSizeX*0.5f - 60, 0, 0 );
					lbDetail.transform.localPosition = new Vector3( newSizeX*-0.5f  + 60, 0, 0 );
				}
			}
			// The quantity is recounted from refs on every refresh, so a row whose refs are gone
			// hides itself.
			data.Quan = data.refs.Count;
			if (data.Quan <= 0) {
				needRefresh = false;
				gameObject.SetActive(false);
				return;
			}

			gameObject.name = data.Quan + "x" + data.Name;
			if (data.Quan > 1) {
				// Example: 3 refs show as a grey "3x" prefix before the name, while a single ref
				// shows the name alone.
				lb.text = "[c][BDBDBD]" + data.Quan + "x[-][/c] " + data.Name;
			} else {
				lb.text = data.Name;
			}
			
			// Fee and discount appear only when their fixed value against Price is non-zero, and
			// they show the ToPercentage value. The discount comes first, after three spaces.
			string fee = "+";
			if (data.Fee != null && data.Fee.ToFixed(data.Price).Value != 0) {
				fee += ((decimal?)(data.Fee.ToPercentage(data.Price))).ToString();
			} else {
				fee = string.Empty;
			}
			string disc = "   ";
			if (data.Disc != null && data.Disc.ToFixed(data.Price).Value != 0) {
				disc +=  ((decimal?)data.Disc.ToPercentage(data.Price)).ToString();
			} else {
				disc = string.Empty;
			}
			lbDetail.text = disc + fee;
			needRefresh = false;
		} else {
			needRefresh = false;
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With data cleared, the refresh takes the hidden branch.
	/// </summary>
	public void ReSet () {
		data = null;
		needRefresh = true;
		RefreshDisplay (newSizeX, isTableA);
	}

	public void MoveAll () {
		transTableOperations.MoveObj(this, true);
	}

	void OnClick () {
		transTableOperations.MoveObj(this, false);
	}
}
