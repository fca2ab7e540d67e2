/*
 * Runs one table tile. OnBindDBRef colors it by its order: online tables use the order's accepted,
 * waiting and delivering flags, and other tables use an OrderState. The same pass decides whether
 * the tile may be dragged. OnResize stores the size that OnBindDBRef later uses to place the
 * label, so a resize should come before a bind. A press held past dragDelay on a draggable tile
 * starts a table operation through transOp and dTray. Any movement before then scrolls viewTable
 * instead. When a drag ends, the drop goes to the trash table handling, a transOp operation, the
 * draft tray, or a cancel, in that order.
 */
using UnityEngine;
using System;
using System.Linq;
using RMS.Data;
using POS.Business;

[Serializable]
public class EntityTable : MCEntity<Table> {

	public ViewTable viewTable;
	public DraftTray dTray;
	public OrderState tState;

	public UISprite bg;
	public UILabel lbIcon;
	
	public bool isOnlineTable;
	/// <summary>
	/// Set by OnBindDBRef from the order state; OnPress arms a drag only when it is true.
	/// </summary>
	bool canDrag = false;

	bool mPressed;
	bool mDragging;
	/// <summary>
	/// RealTime at which a held press turns into a drag.
	/// </summary>
	float mDragStartTime;

	public TransitionTableOperations transOp;

	public bool isDummyTable = false;

	/// <summary>
	/// Last size given to OnResize, read by OnBindDBRef when it places the label.
	/// </summary>
	Vector2 newSize = new Vector2();
	public float dragDelay = 0.2f;

	protected override void OnBindDBRef () {
		if (dbRef == null || dbRef == null) {
			this.gameObject.name = "_NULL";
			this.gameObject.SetActive(false);
			return;
		}
		
		// The trash table shows a localized name. An IndexOutOfRangeException is logged, and
		// binding goes on with the old name.
		try {
			this.gameObject.name = lb.text = (dbRef.ID != MGUI.TrashTableID ? dbRef.DisplayName : Localization.Get("TrashTable"));
		} catch (IndexOutOfRangeException e) {
			Debug.Log(e.Source);
		}
		
		this.gameObject.SetActive(true);
		isOnlineTable = dbRef.IsOnline;
		if (isOnlineTable) {
			bg.spriteName = "PAD-Extrude-Deep";
			bg.type = UIBasicSprite.Type.Sliced;
			lb.color = Color.white;
			var ttord = dbRef.Order;
			if (ttord != null) {
				Color t = bg.color;
				string ico = string.Empty;
				// Order of checks: not accepted and waiting, then accepted and waiting (the only
				// draggable case), then accepted and idle, then delivering. If none match, the
				// color is unchanged and the icon is empty, and canDrag keeps its previous value.
				if (ttord.IsAccepted == false && ttord.IsWaiting) {
					t = MC.Red;
				} else if (ttord.IsAccepted && ttord.IsWaiting) {
					t = MC.mRed(-2f);
					ico = "[check]";
					canDrag = true;
				} else if (ttord.IsAccepted && ttord.IsWaiting==false && ttord.IsDelivering==false) {
					t = MC.JalmezaOrange;
					ico = " [process]";
				} else if (ttord.IsAccepted && ttord.IsDelivering) {
					t = MC.Green;
					ico = "[out] ";
				}
				lbIcon.color = bg.color = t;
				lbIcon.text = ico;
				lbIcon.gameObject.SetActive(!string.IsNullOrEmpty(lbIcon.text));
			} else {
				bg.color = MC.Gray(0.9f);
				lb.color = MC.Gray(0.35f);
				canDrag = false;
				
				
				lbIcon.gameObject.SetActive(false);
			}
		} else {
			bg.spriteName = "PAD_Circle_Shadow";
			bg.type = UIBasicSprite.Type.Simple;
			if (lbIcon) {
				lbIcon.gameObject.SetActive (false);
			}

			// The state is Gray without an order and Green when order checks are off; otherwise
			// MT.CheckTableState computes it. A Locker on the table overrides all of these with
			// Red.
			var ttord = dbRef.Order;
			if (ttord == null) {
				tState = OrderState.Gray;
			}
			if (ttord != null) {
				if (!ViewTable.CanCheckOrderState) {
					tState = OrderState.Green;
				} else {
					tState = MT.CheckTableState (dbRef.Order);
				}
			}
			if (dbRef.Locker != null) {
				tState = OrderState.Red;
			}
			
			// States without a branch here keep the previous colors and drag flag.
			if (tState == OrderState.Orange) {
				bg.color = MC.JalmezaOrange; lb.color = Color.white;
				canDrag = true;
			}
			if (tState == OrderState.Yellow) {
				bg.color = MC.ColDarker(Color.yellow); lb.color = Color.white;
				canDrag = true;
			}
			if (tState == OrderState.Green) {
				bg.color = new Color(0.2f, 0.8f, 0.2f, 1.0f); lb.color = Color.white;
				canDrag = true;
			} else if (tState == OrderState.Red) {
				
				bg.color = Color.red; lb.color = Color.white;
				canDrag = false;
				
			} else if (tState == OrderState.Gray) {
				bg.color = MC.Gray(0.9f); lb.color = MC.Gray(0.35f);
				canDrag = false;
			}
		}

		// The label is raised 5 units when its height is under 40, and 3 otherwise. Example:
		// newSize 120x120 gives (60, -55).
		if (lb.height < 40) {
			MT.VecPos2(lb.transform, newSize.x*0.5f, newSize.y*-0.5f + 5);
		} else {
			MT.VecPos2(lb.transform, newSize.x*0.5f, newSize.y*-0.5f + 3);
		}
	}

	protected override void OnResize (Vector2 gNewSize) {
		newSize = gNewSize;
		
		wg.width = (int)gNewSize.x;
		wg.height = (int)gNewSize.y;
		
		MT.VecPos2 (bg.transform, gNewSize.x*0.5f, gNewSize.y*-0.5f);
		
		if (MGUI.dpi > 0) {
			// The circle is 0.6 of dpi: 96 px at dpi 160. The icon then sits 9 units inside its
			// top-left corner, at (-39, 39).
			bg.width = bg.height = Mathf.RoundToInt(0.6f * MGUI.dpi * MGUI.sUIRoot.pixelSizeAdjustment);
		}
		
		MT.VecPos2(lbIcon.transform, bg.width*-0.5f+9, bg.width*0.5f-9);
		lb.width = bg.width - 10;
	}

	/// <summary>
	/// Unlike the menu tile, a reset leaves the object active and only clears the text, the colors
	/// and the drag flag.
	/// </summary>
	protected override void OnReSet () {
		dbRef = null;
		lb.text = string.Empty;
		bg.color = MC.Gray (0.9f);
		lb.color = MC.Gray (0.55f);
		canDrag = false;
	}
	
	void OnClick () {
		MGUI.UICloseKeyBoard ();
		transOp.gameObject.SetActive (false);

		// Online tables without an order ignore taps, and so does the trash table without an
		// order.
		if (isOnlineTable && dbRef.Order == null) { return; } 
		if (isOnlineTable && dbRef.Order == null) { return; } 
		if (dbRef.ID == MGUI.TrashTableID && dbRef.Order == null) { return; } 
			viewTable.OpenTable(this);
			dTray.ReSetTray ();
	}

	#region Draggable

	/// <summary>
	/// Example: a press at time 10.0 with delay 0.2 arms the timer, and Update starts dragging
	/// after 10.2 if the press is still held and has not scrolled.
	/// </summary>
	protected void OnPress (bool isPressed) {
		MGUI.UICloseKeyBoard ();
		viewTable.LockMove = false;
		if (canDrag && isPressed)
		{
			mDragStartTime = RealTime.time + dragDelay;
			mPressed = true;
		}
		else mPressed = false;
		
		if (!isPressed) {
			viewTable.CheckDraggedPos();
		}
	}
	
	void Update ()
	{
		if (mPressed && !mDragging && mDragStartTime < RealTime.time) StartDragging();
	}
	
	void StartDragging ()
	{
		MGUI.UICloseKeyBoard ();
		if (!mDragging) {
			GestureManager.IgnoreThisSwipe = true;
			mDragging = true;
			
			dTray.StartDragging();
			transOp.gameObject.SetActive(true);
			transOp.StartDragging(transform.position, bg.transform.localPosition, dbRef, bg.color);
		}
	}

	/// <summary>
	/// Moving before the hold delay ends disarms the press and scrolls the view, so a drag can only
	/// start from a still press.
	/// </summary>
	void OnDrag (Vector2 delta) {
		if (mDragging) {
			transOp.OnDragMove(delta);
			dTray.draggingDummyTable = isDummyTable;
		} else {
			mPressed = false;
			transOp.gameObject.SetActive (false);

			viewTable.OnDraggedByEntity(delta);
		}
		viewTable.LockMove = true;
	}

	void OnDragEnd () {
		if (mDragging) {
			mDragging = false;
			mPressed = false;
			dTray.draggingDummyTable = false;
			// A drag from the trash table never starts an operation; it resets the tray and hides
			// transOp.
			if (dbRef.ID == MGUI.TrashTableID) {
				dTray.ReSetTray();
				transOp.gameObject.SetActive (false);
			} else if (transOp.StartOperationIfPossible(UICamera.hoveredObject, bg.transform.localPosition)) {
				dTray.ReSetTray();
			} else if (UICamera.hoveredObject != null && UICamera.hoveredObject.GetComponent<DraftTray> () != null) {
				dTray.Drop (dbRef);
			} else {
				dTray.CancelDrag ();
			}
		}
		viewTable.LockMove = false;
	}
	#endregion

	protected override void OnLoadIMG(bool force) {
	}
}
