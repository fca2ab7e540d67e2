/*
 * Controls the finished-orders screen, which shows a grid of days and, once a day is chosen, a
 * paged grid of that day's orders. On init it wires itself into its adapter, layout and two
 * transitions. It switches MGUI.UIState between the date and order views and keeps the content
 * transparent until OnTurnVisible. Page turns run as a frame-driven animation of bgFO in Update:
 * StartFlipping begins the first half, ReDrawAndFlipBack moves offsetFO by one page and rebinds at
 * the midpoint, and DoneFlipping ends the second half. ShowFO, DoHideFO and ShowFOSum do nothing
 * while flipping is set.
 */
using UnityEngine;
using POS.Business;
using RMS.Common;

public class GO_FinishedDatesOrders : StaticGraphicalObject<GO_FinishedDatesOrders> 
{
	public GO_FinishedOrderSum goFinishedOrderSum;

	public GO_Action goAction;
	public Adapter_FinishedDatesOrders adapter;
	public Layout_FinishedDatesOrders layoutGF;
	public Trans_FinishedDatesOrders transDA;
	public Trans_FinishedDatesOrders transFO;
	public GameObject loadingObj;

	// Update
	internal GO_FinishedDatesOrdersCell chosenDACell;
	internal GO_FinishedDatesOrdersCell chosenFOCell;
	/// <summary>
	/// Flip state: flipping marks a running animation half, and flippingBack selects the second
	/// half. redrawNextFrame requests the rebind between halves, and flipBackNextFrame skips one
	/// Update after it.
	/// </summary>
	internal bool flipping = false;
	internal bool flippingBack = false;
	internal bool redrawNextFrame = false;
	internal bool flipBackNextFrame = false;
	/// <summary>
	/// Direction of the current flip, set by NextPage or PrevPage before StartFlipping.
	/// </summary>
	private bool nextPage = true;
	public float flipSpeed = 0.01f;

	protected override void OnInit()
	{
		// The typed fields and the base properties point at the same objects; Trans starts as the
		// date-view transition.
		adapter.GO = adapter.go = this;
		Adapter = adapter;

		layoutGF.GO = layoutGF.go = this;
		Layout = layoutGF;
		transDA.GO = transDA.go = this;
		Trans = transDA;
		transFO.GO = transFO.go = this;

		Rect.alpha = 0;
		Trans.GrTransObj.SetActive(false);
		transFO.GrTransObj.SetActive(false);
		ContentGr.SetActive(false);
	}

	protected override void OnShow()
	{
		MGUI.UIState = GUIState.ViewFODates;
		GO_Action.ContentGr.SetActive(false);
		ContentGr.SetActive(true);
		Trans.FindTargetTransform();
		layoutGF.FindSplitCount();
		Rect.alpha = 0;
		loadingObj.SetActive(true);
	}

	protected override void OnHide()
	{
		Rect.alpha = 0;
	}

	public void ShowFO(GO_FinishedDatesOrdersCell gChosenDACell)
	{
		if (flipping) return;

		// The order view always opens on its first page. chosenDACell must be set before binding
		// because the adapter reads its date.
		adapter.offsetFO = 0;
		chosenDACell = gChosenDACell;
		MGUI.UIState = GUIState.ViewFO;

		Rect.alpha = 0;
		loadingObj.SetActive(true);
		transFO.FindTargetTransform();

		MT.VecScale(layoutGF.bgFO.transform, 1, 1);
		layoutGF.bgFO.pivot = UIWidget.Pivot.Center;
		transFO.twPosFO.gameObject.SetActive(true);
		vState = ViewState.Showing;
		transFO.StartShowing();
	}

	public static void HideFO()
	{
		s.DoHideFO();
	}

	public void DoHideFO()
	{
		if (flipping) return;

		// Restores bgDA's colour, which UpdateVisual copies from bgFO while the order view is
		// shown.
		layoutGF.bgDA.color = Color.white;
		chosenDACell = null;
		Rect.alpha = 0;
		MT.VecScale(layoutGF.bgFO.transform, 1, 1);
		layoutGF.bgFO.pivot = UIWidget.Pivot.Center;
		transFO.twPosFO.gameObject.SetActive(true);
		vState = ViewState.Shown;
		transFO.StartHiding();
	}

	public void ShowFOSum(GO_FinishedDatesOrdersCell gChosenFOCell)
	{
		if (flipping) return;

		// Hides bgFO and the grid content while the summary is shown; BackToFOFromFOSum brings the
		// content back.
		chosenFOCell = gChosenFOCell;
		GO_FinishedOrderSum.Show();

		layoutGF.bgFO.gameObject.SetActive(false);
		ContentGr.SetActive(false);
	}

	protected override void OnDoneWaitTransition ()
	{
		if (vState == ViewState.Hidden)
		{
			Trans.GrTransObj.SetActive(false);
			ContentGr.SetActive(false);
			GO_Action.ContentGr.SetActive(true);
		}
	}

	protected override void OnTurnVisible()
	{
		Rect.alpha = 1;
		loadingObj.SetActive(false);
	}

	public void NextPage()
	{
		nextPage = true;
		StartFlipping();

	}

	public void PrevPage()
	{
		nextPage = false;
		StartFlipping();

	}

	void Update()
	{
		// Animation advances only while the view is fully shown.
		if (vState != ViewState.Shown) return;

		if (flipBackNextFrame)
		{
			flipBackNextFrame = false;
			return;
		}

		if (redrawNextFrame)
		{
			ReDrawAndFlipBack();
		}
		else if (flipping)
		{
			if (!flippingBack)
			{
				// First half: runs each frame until bgFO's localScale.x reaches 0.9, then requests
				// the rebind for the next frame.
				if (layoutGF.bgFO.transform.localScale.x < .9f)
				{
					MT.VecScaleAdd(layoutGF.bgFO.transform, 1, Time.deltaTime * flipSpeed);
				}
				else
				{
					MT.VecScale(layoutGF.bgFO.transform, 1, 1);
					flipping = false;
					redrawNextFrame = true;
				}
			}
			else
			{
				// Second half: runs until localScale.x falls to 0.1, then DoneFlipping hides bgFO.
				if (layoutGF.bgFO.transform.localScale.x > .1f)
				{
					MT.VecScaleAdd(layoutGF.bgFO.transform, 1, Time.deltaTime * -flipSpeed);
				}
				else
				{
					DoneFlipping();
				}
			}
		}
	}

	void ReDrawAndFlipBack()
	{
		redrawNextFrame = false;
	
		// The offset moves by one page of cells; for example, a 3 by 2 grid moves offsetFO from 0
		// to 6.
		if (nextPage)
			adapter.offsetFO += Mathf.RoundToInt(layoutGF.SplitCount.x * layoutGF.SplitCount.y); 
		else
			adapter.offsetFO -= Mathf.RoundToInt(layoutGF.SplitCount.x * layoutGF.SplitCount.y);
		
		// The pivot goes to the side opposite the one StartFlipping used.
		layoutGF.bgFO.pivot = nextPage ? UIWidget.Pivot.Left : UIWidget.Pivot.Right;
		flipping = true;
		adapter.BindData();
		LayOuting();
		flippingBack = true;
		// Makes the next Update return early, so the second half starts one frame after the
		// rebind.
		flipBackNextFrame = true;
		MT.VecScale(layoutGF.bgFO.transform, 1, 1);
	}

	void StartFlipping()
	{
		layoutGF.bgFO.gameObject.SetActive(true);

		layoutGF.bgFO.pivot = nextPage ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;
		MT.VecPos(layoutGF.bgFO.transform, 1, nextPage ? layoutGF.GridRect.width * .5f : layoutGF.GridRect.width * -.5f);
		MT.VecScale(layoutGF.bgFO.transform, 1, 0);
		redrawNextFrame = false;
		flippingBack = false;
		flipping = true;

		loadingObj.SetActive(true);
	}

	void DoneFlipping()
	{
		MT.VecScale(layoutGF.bgFO.transform, 1, 0);
		flipping = false;
		layoutGF.bgFO.gameObject.SetActive(false);
	}

	public void BackToDAFromFO()
	{
		chosenDACell = null;

		// Lays every cell out again and refreshes the header and paging buttons.
		for (int i = 0; i < layoutGF.Cells.Count; i++)
			layoutGF.Cells[i].Layout.DoLayout();

		layoutGF.UpdateVisual();
		Rect.alpha = 1;
	}

	public void BackToFOFromFOSum()
	{
		chosenFOCell = null;
		ContentGr.SetActive(true);
	}
}
