/*
 * Overlay that follows a dragged table and, when the table is dropped on another table, offers a
 * merge or move and a split. opState records which tween is running, and DoneTween branches on it
 * to finish each opening or closing step. For a split, both tables' order items are grouped into
 * SplitItem rows, and the user moves rows between the two columns. ConfirmSplit then works out
 * which ordered items changed sides, and DoSplit applies them after the hide tween. The static s
 * lets the static hide methods reach the instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using POS.Business;
using RMS.Data;

public class TransitionTableOperations : MonoBehaviour
{
	/// <summary>
	/// DoneTween branches on HidingChoseOp, OpeningChoseOp, HidingSplit and OpeningSplit.
	/// ShowDataTableA and ShowDataTableB use SplittingA and SplittingB to tell which column is on
	/// screen.
	/// </summary>
	public enum TableOpState {HidingChoseOp, Hidden, OpeningChoseOp, ChosingOp, OpeningSplit, SplittingA, SplittingB, HidingSplit}
	public TableOpState opState = TableOpState.Hidden;
	
	/// <summary>
	/// Assigned in the constructor, so it refers to the most recently constructed instance.
	/// </summary>
	static TransitionTableOperations s;
	public UIRoot  uiRoot;
	public ViewTable viewTable;
	public UIWidget wg;
	public UILabel lbTableName;
	public Table draggingTable;
	public Table droppedOnTable;
	
	public UISprite bgChooseButtA;
	public UISprite bgChooseButtB;
	Color tableColor;
	public UILabel lbButtA;
	public UILabel lbButtB;
	public UILabel lbTableA;
	public UILabel lbTableB;
	public BoxCollider bgCollie;
	
	public UI2DSprite iconButtA;
	public Sprite iconMerge;
	public Sprite iconMove;
	
	Vector3 droppedOnPos;
	Vector3 droppedOnOffset;
	public UIPlayTween twPlayChoseOp;
	public GameObject grChoseOp;
	public GameObject grSplitTable;
	
	public GameObject dimBG;
	public GameObject buttClose;
	public GameObject loadingIndicator;
	public KBSearch kbSearch;
	
	public Transform scrollBar;
	public TweenPosition twPos;
	public TweenWidth twW;
	public TweenHeight twH;
	public UIWidget whl;
	
	List<SplitItem> itemsA = new List<SplitItem>();
	List<SplitItem> itemsB = new List<SplitItem>();
	public List<SplitObj> Objs = new List<SplitObj>();
	public int sizeX;
	
	public UIWidget wgTableA;
	public UIWidget wgTableB;
	public UISprite padBG;
	public UIScrollView scrollParent;
	public GameObject listPrefab;
	public GameObject dimTableA;
	public GameObject dimTableB;
	
	public TweenPosition twFlyPos;
	public TweenWidth twFlyW;
	public UIPlayTween twFlyPlay;
	
	public TransitionTableOperations()
	{
		s = this;
	}
	
	/// <summary>
	/// Starts collapsed at 100 by 100 with every sub-panel hidden, and deactivates its own
	/// GameObject.
	/// </summary>
	void Start()
	{
		wg.width = wg.height = 100;
		lbTableName.text = string.Empty;
		grChoseOp.SetActive(false);
		grSplitTable.SetActive(false);
		dimBG.SetActive(false);
		buttClose.SetActive(false);
		gameObject.SetActive(false);
		loadingIndicator.SetActive(false);
	}
	
	public void StartDragging(Vector3 pos, Vector3 offSet, Table gDraggingTable, Color gTableColor)
	{
		// The darkened table colour is stored in tableColor because ShowDataTableA and
		// ShowDataTableB darken it further for the column that is not selected.
		tableColor = MC.ColDarker(gTableColor);
		bgCollie.GetComponent<UISprite>().color = bgChooseButtB.color = bgChooseButtA.color = tableColor;
		// The background collider stays off until the OpeningChoseOp branch of DoneTween enables
		// it again.
		bgCollie.enabled = false;
		grChoseOp.SetActive(false);
		dimBG.SetActive(false);
		buttClose.SetActive(false);
		
		wg.width = wg.height = 100;
		transform.position = pos;
		transform.localPosition += offSet;
		draggingTable = gDraggingTable;
		lbTableName.text = draggingTable.Name;
		lbTableName.gameObject.SetActive(true);
	}
	
	public void OnDragMove(Vector2 delta)
	{
		// Drag deltas are scaled by the UIRoot's pixelSizeAdjustment before being added to the
		// local position.
		transform.localPosition += (Vector3)delta * uiRoot.pixelSizeAdjustment;
	}
	
	public bool StartOperationIfPossible(GameObject droppedOnGO, Vector3 offSet)
	{
		EntityTable e = droppedOnGO.GetComponent<EntityTable>();
		// Returns false and hides the overlay when the drop target has no EntityTable or no bound
		// table, or is the dragged table itself, unless that target is flagged isOnlineTable.
		if(e == null){ gameObject.SetActive(false); return false; }
		if(e.dbRef == null){ gameObject.SetActive(false); return false; }
		if(e.dbRef.ID == this.draggingTable.ID && !e.isOnlineTable){ gameObject.SetActive(false); return false; }
		
		this.droppedOnTable = e.dbRef;
		this.droppedOnPos   = droppedOnGO.transform.position;
		this.droppedOnOffset= offSet;
		OpenTableOpChosing();
		
		return true;
	}

	public void OpenTableOpChosing()
	{
		kbSearch.Hide();
		// Dragging the table whose ID is MGUI.TrashTableID opens nothing.
		if(draggingTable.ID == MGUI.TrashTableID){ return; }

        // An online table dropped on a free online table is moved at once, without showing the
        // chooser.
        if(draggingTable.IsOnline && droppedOnTable.IsOnline && droppedOnTable.IsFree)
        {
            StartCoroutine(ExecuteOperationOptionA(false));
            return;
        }

		// The chooser grows from 100x100 to 444x222, starting at the drop position. When the tween
		// ends, DoneTween's OpeningChoseOp branch fills in the buttons.
		twW.from = 100;
		twW.to   = 444;
		twH.from = 100;
		twH.to   = 222;
		
		transform.position = droppedOnPos;
		transform.localPosition += droppedOnOffset;
		twPos.from = transform.localPosition;
		
		lbTableName.gameObject.SetActive(false);
		dimBG.SetActive(true);
		MT.VecPos2(buttClose.transform, 206, 95);
		
		opState = TableOpState.OpeningChoseOp;
		MGUI.UIState = GUIState.TableOpChossing;
		twPlayChoseOp.Play(true);
	}
	
	public void DoneTween()
	{
		if(opState == TableOpState.HidingChoseOp)
		{
			dimBG.SetActive(false);
			MGUI.UIGoBackCallBack();
			opState = TableOpState.Hidden;
			gameObject.SetActive(false);
		}
		else if(opState == TableOpState.OpeningChoseOp)
		{
			bgCollie.enabled = true;
			// The same test as OperationOptionA: a target that already has an order offers a
			// merge, otherwise a move.
			if(droppedOnTable.Order != null){ lbButtA.text = Localization.Get("str-Merge")+" "+draggingTable.Name+" "+Localization.Get("str-With")+" "+droppedOnTable.Name; iconButtA.sprite2D = iconMerge; }
			else                            { lbButtA.text = Localization.Get("str-Move")+" "+draggingTable.Name+" "+Localization.Get("str-to")+" "+droppedOnTable.Name; iconButtA.sprite2D = iconMove; }
			lbButtB.text = Localization.Get("str-Split")+" "+draggingTable.Name+" "+Localization.Get("str-to")+" "+droppedOnTable.Name;
			grChoseOp.SetActive(true);
			buttClose.SetActive(true);
			opState = TableOpState.ChosingOp;
		}
		else if(opState == TableOpState.HidingSplit)
		{
            // Without ConfirmingSplit set, the split view was closed without confirming, so the
            // chooser comes back.
            if(!ConfirmingSplit)
            {
			    grChoseOp.SetActive(true);
			    buttClose.SetActive(true);
			    opState = TableOpState.ChosingOp;
                MGUI.UIGoBackCallBack();
                return;
            }
            MGUI.UIGoBackCallBack();
            lbTableName.text = Localization.Get("str-Splitting");
		    lbTableName.gameObject.SetActive(true);
			loadingIndicator.SetActive(true);
			// The split runs 0.2 seconds later, and the IsInvoking check keeps a repeated callback
			// from scheduling it twice.
			if(!IsInvoking("DoSplit")) Invoke("DoSplit", 0.2f);
		}
		else if(opState == TableOpState.OpeningSplit)
		{
			lbTableA.text = draggingTable.Name;
			lbTableB.text = droppedOnTable.Name;

			padBG.spriteName = "PAD-Round half";
			scrollBar.gameObject.SetActive(true);
			grSplitTable.SetActive(true);
			buttClose.SetActive(true);
			
			// opState is still OpeningSplit here, so ShowDataTableA's guard lets the first draw
			// through.
			BindDataTableA();
			BindDataTableB();
			ShowDataTableA();
		}
	}
    public static void HideTableOpChosing()
    {
        s.DoHideTableOpChosing();
    }
    /// <summary>
    /// Clears both tables and plays the chooser tween in reverse, and the HidingChoseOp branch of
    /// DoneTween finishes the close.
    /// </summary>
    public void DoHideTableOpChosing()
    {
        twW.from = 100;
        twW.to   = 444;
        twH.from = 100;
        twH.to   = 222;
        draggingTable = null;
        droppedOnTable = null;
        buttClose.SetActive(false);
        grChoseOp.SetActive(false);
        opState = TableOpState.HidingChoseOp;
        twPlayChoseOp.Play(false);
    }
    
	public void OperationOptionA()
	{
        if(!MCheck.Permission(StaffPermissions.POS_TableMove))
        {
            return;
        }
		grChoseOp.SetActive(false);
		lbTableName.gameObject.SetActive(true);
		loadingIndicator.SetActive(true);
		// The operation is a merge when the target table already has an order, and a move
		// otherwise.
		StartCoroutine(ExecuteOperationOptionA(droppedOnTable.Order != null));
	}

	System.Collections.IEnumerator ExecuteOperationOptionA(bool isMerge)
	{
		if(isMerge) lbTableName.text = Localization.Get("str-Merging");
		else lbTableName.text = Localization.Get("str-Moving");
		// The status label is set before the 0.1 second wait, and only then is the merge or move
		// called.
		yield return new WaitForSeconds(0.1f);
		
		bool success = false;
		if(isMerge) success = draggingTable.MergeOrderTo(droppedOnTable);
		else success = draggingTable.MoveOrderTo(droppedOnTable);
		
		if(success)
		{
			if(isMerge) MGUI.Toast(ToastType.Normal, 1.0f, Localization.Get("Tst-MergingDone"));
			else        MGUI.Toast(ToastType.Normal, 1.0f, Localization.Get("Tst-MovingDone"));
		}
		else
		{
			if(isMerge) MGUI.Toast(ToastType.Normal, 2.0f, Localization.Get("Tst-MergingFailed"));
			else        MGUI.Toast(ToastType.Normal, 2.0f, Localization.Get("Tst-MovingFailed"));
		}
		
		lbTableName.text = string.Empty;
		loadingIndicator.SetActive(false);
		grChoseOp.SetActive(true);
		lbTableName.gameObject.SetActive(false);

        // On success the overlay always closes. On failure it closes only in the ViewT state,
        // otherwise the chooser is shown again for a retry.
        if(success)
        {
            if(MGUI.UIState != GUIState.ViewT)
            {
                MGUI.UIGoBack();
            }
            else
            {
                HideTableOpChosing();
            }
            dimBG.SetActive(false);
		    opState = TableOpState.Hidden;
		    gameObject.SetActive(false);
        }
        else
        {
            if(MGUI.UIState == GUIState.ViewT)
            {
                HideTableOpChosing();
                dimBG.SetActive(false);
		        opState = TableOpState.Hidden;
		        gameObject.SetActive(false);
            }
        }
	}
	
	public void OperationOptionB()
	{
        if(!MCheck.Permission(StaffPermissions.POS_TableMove))
        {
            return;
        }
		grChoseOp.SetActive(false);
		buttClose.SetActive(false);
		twPos.from = Vector3.zero;
		twPos.to   = new Vector3(0, -40, 0);
		twW.from = 444;
		twH.from = 222;
		twH.to   = 800;
		// The split width is capped at 600, otherwise it is the available width minus 20. For
		// whl.width 500, sizeX is 480, each column is floor(240 - 2.5) = 237 wide, the columns sit
		// at -121.25 and +121.25, and the scroll bar is placed at -235.
		if(whl.width > 600) sizeX = 600;
		else                sizeX = whl.width - 20;
		twW.to   = sizeX;
		MT.VecPos(scrollBar, 1, sizeX * -0.5f + 5);
		int ssx = Mathf.FloorToInt(sizeX * 0.5f - 2.5f);
		wgTableA.width = wgTableB.width = ssx;
		MT.VecPos(wgTableA.transform, 1, sizeX * -0.25f - 1.25f);
		MT.VecPos(wgTableB.transform, 1, sizeX *  0.25f + 1.25f);
		MT.VecPos2(buttClose.transform, sizeX * 0.5f - 16, 426);
		// The tweens are rewound with their new from and to values and played forward, and
		// DoneTween's OpeningSplit branch then builds the two columns.
		twPos.ResetToBeginning();
		twW.ResetToBeginning();
		twH.ResetToBeginning();
		twPlayChoseOp.Play(true);
		MGUI.UIState = GUIState.TableOpSplitting;
		opState = TableOpState.OpeningSplit;
	}
	public static void HideTableSplitting()
	{
		s.DoHideTableSplitting();
	}
	/// <summary>
	/// Closes by playing forward with from and to swapped, back to 444x222, not by reversing.
	/// Clearing itemsA and itemsB means the next split rebuilds both columns from the current
	/// orders.
	/// </summary>
	public void DoHideTableSplitting()
	{
		twPos.from = new Vector3(0, -40, 0);
        twPos.to   = Vector3.zero;
        twW.from = sizeX;
		twW.to   = 444;
		twH.from = 800;
		twH.to   = 222;
		padBG.spriteName = "PAD-Round";
		buttClose.SetActive(false);
		grSplitTable.SetActive(false);
		MT.VecPos2(buttClose.transform, 206, 95);
		itemsA.Clear();
		itemsB.Clear();
		opState = TableOpState.HidingSplit;
		twPos.ResetToBeginning();
		twW.ResetToBeginning();
		twH.ResetToBeginning();
		twPlayChoseOp.Play(true);
	}
	
	/// <summary>
	/// Groups the dragged table's items by menu item, extra fee, discount and note text, and makes
	/// each group one SplitItem whose Quan is the group size and whose refs hold every item in the
	/// group. For example, three plain coffees and one coffee with a note become two rows, with
	/// Quan 3 and 1.
	/// </summary>
	void BindDataTableA()
	{
		if(draggingTable.Order != null && draggingTable.Order.Items.Length > 0)
		{
			Dictionary<string, List<OrderedItem>> dic = new Dictionary<string, List<OrderedItem>>();
			foreach(OrderedItem oi in draggingTable.Order.Items)
			{
				string s = oi.MenuItemID+"_"+(string)oi.ExtraFee+"_"+(string)oi.Discount+"_"+oi.NoteText;
				if(!dic.ContainsKey(s)) dic[s] = new List<OrderedItem>();
				dic[s].Add(oi);
			}

			int count = 0;
			foreach(KeyValuePair<string, List<OrderedItem>> kvp in dic)
			{
				// The first item of a group seeds the new SplitItem, whose constructor puts it in
				// refs, so only the rest of the group is appended.
				if(itemsA.Count <= count) itemsA.Add(new SplitItem(kvp.Value[0]));
				kvp.Value.RemoveAt(0);
				itemsA[count].Quan = kvp.Value.Count + 1;
				itemsA[count].refs.AddRange(kvp.Value);
				count++;
			}
		}
	}
	
	/// <summary>
	/// Does the same grouping as BindDataTableA, for the dropped-on table into itemsB.
	/// </summary>
	void BindDataTableB()
	{
		if(droppedOnTable.Order != null && droppedOnTable.Order.Items.Length > 0)
		{
			Dictionary<string, List<OrderedItem>> dic = new Dictionary<string, List<OrderedItem>>();
			foreach(OrderedItem oi in droppedOnTable.Order.Items)
			{
				string s = oi.MenuItemID+"_"+(string)oi.ExtraFee+"_"+(string)oi.Discount+"_"+oi.NoteText;
				if(!dic.ContainsKey(s)) dic[s] = new List<OrderedItem>();
				dic[s].Add(oi);
			}

			int count = 0;
			foreach(KeyValuePair<string, List<OrderedItem>> kvp in dic)
			{
				if(itemsB.Count <= count) itemsB.Add(new SplitItem(kvp.Value[0]));
				kvp.Value.RemoveAt(0);
				itemsB[count].Quan = kvp.Value.Count + 1;
				itemsB[count].refs.AddRange(kvp.Value);
				count++;
			}
		}
	}
	
	// show table A stuff at list
	public void ShowDataTableA()
	{
		// Returns early when column A is already shown, which is why MoveObj first sets opState to
		// OpeningSplit to force a redraw.
		if(opState == TableOpState.SplittingA) return;
		
		lbTableA.color = Color.white;
		lbTableB.color = MC.ColDarker(tableColor, 2);
		
		dimTableA.SetActive(false);
		dimTableB.SetActive(true);
		
		// Every pooled row is released by clearing its data, and the loop below reuses free rows.
		// New ones are instantiated only when none is free, so Objs only grows.
		for(int i=0; i<Objs.Count; i++)
		{
			Objs[i].ReSet();
			Objs[i].data = null;
		}
		for(int i=0; i<itemsA.Count; i++)
		{
			SplitObj e = GetEntFromPoolOrCreateNew();
			if(e == null)
			{
				e = NGUITools.AddChild(scrollParent.gameObject, listPrefab).GetComponent<SplitObj>();
				Objs.Add(e);
			}
			e.data = itemsA[i];
			e.needRefresh = true;
			e.RefreshDisplay(sizeX, true);
		}

		ReArrange();
		opState = TableOpState.SplittingA;
	}
	
	// show table b stuff at list
	public void ShowDataTableB()
	{
		if(opState == TableOpState.SplittingB) return;
		
		lbTableA.color = MC.ColDarker(tableColor, 2);
		lbTableB.color = Color.white;
		
		dimTableA.SetActive(true);
		dimTableB.SetActive(false);
		
		for(int i=0; i<Objs.Count; i++)
		{
			Objs[i].ReSet();
			Objs[i].data = null;
		}
		for(int i=0; i<itemsB.Count; i++)
		{
			SplitObj e = GetEntFromPoolOrCreateNew();
			if(e == null)
			{
				e = NGUITools.AddChild(scrollParent.gameObject, listPrefab).GetComponent<SplitObj>();
				Objs.Add(e);
			}
			e.data = itemsB[i];
			e.needRefresh = true;
			e.RefreshDisplay(sizeX, false);
		}

		ReArrange();
		opState = TableOpState.SplittingB;
	}
	
	/// <summary>
	/// Stacks rows that have data, each taking its rounded height plus 10. Each row is passed the
	/// centre of its slot. For heights 50 and 30, the slots are 60 and 40, the rows get -30 and
	/// -80, and the offset ends at -100. Rows without data are deactivated.
	/// </summary>
	public void ReArrange()
	{
		scrollParent.ResetPosition();
		float off = 0;
		for(int i=0; i<Objs.Count; i++)
		{
			if(Objs[i].data != null)
			{
				float h = Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(Objs[i].transform, false).size.y) + 10;
				MT.VecPos(Objs[i].transform, 2, off - h*0.5f);
				off -= h;
			}
			else
			{
				Objs[i].gameObject.SetActive(false);
			}
		}
		scrollParent.ResetPosition();
	}

	// move a list entity to the other side
	public void MoveObj(SplitObj gObj, bool all)
	{
		if(opState == TableOpState.SplittingA)
		{
			while(gObj.data.refs.Count > 0)
			{
				bool found = false;
				for(int i=0; i<itemsB.Count; i++)
				{
					if(itemsB[i].IsEqual(gObj.data.refs[0]))
					{
						itemsB[i].Quan ++;
						itemsB[i].refs.Add(gObj.data.refs[0]);
						found = true;
						break;
					}
				}
				if(!found) itemsB.Add(new SplitItem(gObj.data.refs[0]));
				gObj.data.refs.RemoveAt(0);
				if(!all) break;
			}
			// After the redraw, opState is SplittingA again, so the fly animation below heads for
			// column B.
			opState = TableOpState.OpeningSplit;
			ShowDataTableA();
		}
		else if(opState == TableOpState.SplittingB)
		{
			while(gObj.data.refs.Count > 0)
			{
				bool found = false;
				for(int i=0; i<itemsA.Count; i++)
				{
					if(itemsA[i].IsEqual(gObj.data.refs[0]))
					{
						itemsA[i].Quan ++;
						itemsA[i].refs.Add(gObj.data.refs[0]);
						found = true;
						break;
					}
				}
				if(!found) itemsA.Add(new SplitItem(gObj.data.refs[0]));
				gObj.data.refs.RemoveAt(0);
				if(!all) break;
			}
			opState = TableOpState.OpeningSplit;
			ShowDataTableB();
		}
		
		// A marker flies from the tapped row's position to the opposite table's header widget.
		twFlyW.ResetToBeginning();
		twFlyPos.ResetToBeginning();
		twFlyW.from = gObj.wg.width;
		twFlyPlay.Play(true);
		twFlyPos.transform.position = gObj.transform.position;
		twFlyPos.from = twFlyPos.transform.localPosition;
		if(opState == TableOpState.SplittingA)
		{
			twFlyPos.to   = wgTableB.transform.localPosition;
		}
		else if(opState == TableOpState.SplittingB)
		{
			twFlyPos.to   = wgTableA.transform.localPosition;
		}
	}

	/// <summary>
	/// Uses the items the two tables held before the split. Items that started on the dragged table
	/// and now sit in column B go to notLongerOnA, and items that started on the dropped-on table
	/// and now sit in column A go to notLongerOnB. Items moved across and back again are in neither
	/// list. The dragged table must have an order, because it is read here without a null check.
	/// </summary>
	public void ConfirmSplit()
	{
		List<ulong> dragged = new List<ulong>();
		for(int i=0; i<draggingTable.Order.Items.Length; i++)
		{
			dragged.Add(draggingTable.Order.Items[i].ID);
		}

		List<ulong> onB = new List<ulong>();
		if(droppedOnTable.Order != null)
		{
			for(int i=0; i<droppedOnTable.Order.Items.Length; i++)
			{
				onB.Add(droppedOnTable.Order.Items[i].ID);
			}
		}
		
		notLongerOnA.Clear();
		for(int i=0; i<itemsB.Count; i++)
		{
			for(int j=0; j<itemsB[i].refs.Count; j++)
			{
				if(dragged.Contains(itemsB[i].refs[j].ID))
				{
					notLongerOnA.Add(itemsB[i].refs[j]);
				}
			}
		}
		
		notLongerOnB.Clear();
		for(int i=0; i<itemsA.Count; i++)
		{
			for(int j=0; j<itemsA[i].refs.Count; j++)
			{
				if(onB.Contains(itemsA[i].refs[j].ID))
				{
					notLongerOnB.Add(itemsA[i].refs[j]);
				}
			}
		}
		
		// The HidingSplit branch of DoneTween reads this flag to decide between returning to the
		// chooser and scheduling DoSplit.
		ConfirmingSplit = true;
		MGUI.UIGoBack();
	}
	
	List<OrderedItem> notLongerOnA  = new List<OrderedItem>();
	List<OrderedItem> notLongerOnB  = new List<OrderedItem>();
	bool ConfirmingSplit = false;
	/// <summary>
	/// Each direction is split only when its list is non-empty, and a failure in either direction
	/// marks the whole split as failed. On failure the split view reopens through OperationOptionB,
	/// with the columns rebuilt from the tables' current orders.
	/// </summary>
	void DoSplit()
	{
		bool success = true;
		
		if(notLongerOnA.Count > 0 && notLongerOnA.Count > 0 && !draggingTable.SplitOrderTo(droppedOnTable, notLongerOnA.ToArray()))
		{
			Debug.Log("error A");
			success = false;
		}
		if(notLongerOnB.Count > 0 && notLongerOnB.Count > 0 && !droppedOnTable.SplitOrderTo(draggingTable, notLongerOnB.ToArray()))
		{
			Debug.Log("error B");
			success = false;
		}
		
		if(success)
		{
			MGUI.Toast(ToastType.Normal, 1.0f, Localization.Get("Tst-SplitDone"));
		}
		else
		{
			MGUI.Toast(ToastType.Normal, 2.0f, Localization.Get("Tst-SplitFailed"));
		}
		
		lbTableName.gameObject.SetActive(false);
		loadingIndicator.SetActive(false);

        ConfirmingSplit = false;
        if(success)
        {
            draggingTable = null;
            droppedOnTable = null;
            itemsA.Clear();
            itemsB.Clear();
            notLongerOnA.Clear();
            notLongerOnB.Clear();
            MGUI.InTransition = false;
            MGUI.UIGoBack();
        }
        else
        {
            OperationOptionB();
        }
    }
    
    /// <summary>
    /// Returns the first pooled row without data, or null when every row is in use, and the callers
    /// then create a new one.
    /// </summary>
    SplitObj GetEntFromPoolOrCreateNew()
    {
    	for(int i=0; i < Objs.Count; i++)
    	{
    		if(Objs[i].data == null)
    		{
    			return Objs[i];
    		}
    	}
    	return null;
    }
}

/// <summary>
/// One row of a split column. It takes the menu item ID and name from its first item, clones that
/// item's fee, discount and price, and keeps every OrderedItem it represents in refs.
/// </summary>
public class SplitItem
{
	public string Name;
	public ulong ID;
	public int Quan = 1;
	public AppliedFee Fee;
	public AppliedFee Disc;
	public Price Price;
	public List<OrderedItem> refs;
	public SplitItem(OrderedItem reff)
	{
		this.ID    = reff.MenuItemID;
		this.Name  = reff.Name;
		this.Fee   = reff.ExtraFee.Clone();
		this.Disc  = reff.Discount.Clone();
		this.Price = reff.Price.Clone();
		this.refs  = new List<OrderedItem>();
		this.refs.Add(reff);
	}
	
	/// <summary>
	/// Matches on menu item ID, then passes each of fee and discount, with its price, to
	/// MT.AppliedFeeAreEqual. Unlike the grouping key in BindDataTableA and BindDataTableB, the
	/// note text is not compared.
	/// </summary>
	public bool IsEqual(OrderedItem other)
	{
		if(ID != other.MenuItemID){ return false; }
		if(!MT.AppliedFeeAreEqual(Fee,  Price, other.ExtraFee, other.Price)){ return false; }
		if(!MT.AppliedFeeAreEqual(Disc, Price, other.Discount, other.Price)){ return false; }
		return true;
	}
}
