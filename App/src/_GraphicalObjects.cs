/*
 * Base framework for UI views. A GraphicalObject MonoBehaviour owns an Adapter for data, a Layout
 * for positioning and widgets, and an optional Transistor for animation, and tracks them in
 * vState. Init runs once, starting from Uninitialized. Show moves through Showing to Shown, and
 * Hide moves through Hiding to Hidden. DoneWaitTransition finishes each step, either at once or
 * after the transition delay; at the end of a show it binds data and lays out the view. The Layout
 * subclasses place cells for tickets, scrolling lists and fixed grids. SettingExecutioner loads,
 * previews, applies and reverts one float setting stored in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Adapter<T> : Adapter where T : Adapter<T>
{
    /// <summary>
    /// Each construction overwrites this field, so it refers to the last T constructed.
    /// </summary>
    public static T s;

    public Adapter()
    {
        s = this as T;
    }
}

public abstract class Adapter
{
    internal GraphicalObject GO;
    //
    public string Name = string.Empty;

    protected Adapter()
    {
    }

    protected virtual void OnBindData()
    {
    }

    public void BindData()
    {
        OnBindData();
    }

    protected virtual void OnReFreshData()
    {
    }

    public void ReFreshData()
    {
        OnReFreshData();
    }

    protected virtual void OnReSet()
    {
    }

    public void ReSet()
    {
        OnReSet();
    }
}

public abstract class StaticGraphicalObject<T> : GraphicalObject where T : StaticGraphicalObject<T>
{
    /// <summary>
    /// This field is shared per closed generic type, so each T keeps its own last-constructed
    /// instance. Every static member below forwards to it and needs such an instance to exist.
    /// </summary>
    static GraphicalObject _s;

    public StaticGraphicalObject()
    {
        _s = this;
    }

    public static T s
    {
        get
        {
            return _s as T;
        }
    }

    public static T This => s;

    internal static Adapter Adapter
    {
        get
        {
            return _s.Adapter;
        }
        set
        {
            _s.Adapter = value;
        }
    }

    public static GameObject ContentGr
    {
        get
        {
            return _s.ContentGr;
        }
    }

    public static ViewState vState
    {
        get
        {
            return _s.vState;
        }
        set
        {
            _s.vState = value;
        }
    }

    public static void Init()
    {
        _s.Init();
    }

    public static void Show()
    {
        _s.Show();
    }

    public static void Hide()
    {
        _s.Hide();
    }

    public static void ReSet()
    {
        _s.ReSet();
    }

    public static void Freze(bool keepBG)
    {
        _s.Freze(keepBG);
    }

    public static void UnFreze()
    {
        _s.UnFreze();
    }
}

public abstract class GraphicalObject : MonoBehaviour
{
    /// <summary>
    /// Adapter, Layout and Trans may be null, and the base methods check each one before use.
    /// ContentGr, by contrast, is required by Init and by freezing.
    /// </summary>
    internal Adapter Adapter;
    internal Layout Layout;
    internal Transistor Trans;
    //
    public ViewState vState;
    internal UIRect Rect;
    public GameObject ContentGr;



    /// <summary>
    /// Freze saves the active states of ContentGr and the transition object here so that UnFreze
    /// can restore them.
    /// </summary>
    internal bool frozen = false;
    internal bool contentGrWasActive = false;
    internal bool transGrWasActive = false;


    protected GraphicalObject()
    {
    }

    protected virtual void OnInit()
    {
    }

    public void Init()
    {
        // This only runs from Uninitialized, so repeated calls do nothing. The order is: Rect
        // lookup, then the subclass's OnInit (where the shown subclasses assign Layout), then
        // Trans.InitTrans, then Layout.InitLayout. Because InitLayout comes last, a Layout
        // assigned in OnInit still gets initialised.
        if (vState == ViewState.Uninitialized)
        {
            vState = ViewState.Initialized;
            Rect = ContentGr.GetComponent<UIRect>();
            OnInit();
            if (Trans != null)
            {
                Trans.InitTrans();
            }
            if (this.Layout != null)
            {
                this.Layout.InitLayout();
            }
        }
    }

    protected virtual void OnShow()
    {
    }

    public void Show()
    {
        // Show is ignored while the object is already Showing or Shown. Without a Trans, the whole
        // show finishes synchronously inside this call, including binding and layout.
        if (vState != ViewState.Showing && vState != ViewState.Shown)
        {
            if (vState == ViewState.Uninitialized)
                Init();
            vState = ViewState.Showing;
            OnShow();
            if (Trans != null)
                Trans.StartShowing();
            else
                DoneWaitTransition();
        }
    }

    protected virtual void OnHide()
    {
    }

    public void Hide()
    {
        // Hide does nothing from Hidden or Initialized, but it does proceed from Uninitialized.
        // ReSet runs before the hide animation starts, so adapter and layout content is already
        // cleared while the tween plays backward.
        if (this.vState != ViewState.Hidden && this.vState != ViewState.Initialized)
        {
            this.vState = ViewState.Hiding;
            OnHide();
            ReSet();
            if (Trans != null)
                Trans.StartHiding();
            else
                DoneWaitTransition();
        }
    }

    protected virtual void OnDoneWaitTransition()
    {
    }

    public void DoneWaitTransition()
    {
        // Trans.DoneTransition must run while vState is still Showing or Hiding, because it uses
        // Showing to detect that a show has just finished.
        if (Trans != null)
            Trans.DoneTransition();

        if (vState == ViewState.Showing)
        {
            // The order here is Shown, then data binding, then layout, so LayOuting sees data that
            // is already bound.
            vState = ViewState.Shown;
            if (Adapter != null)
                Adapter.BindData();

            LayOuting();
            OnDoneWaitTransition();
        }
        else if (vState == ViewState.Hiding)
        {
            vState = ViewState.Hidden;
            // MGUI.UIGoBackCallBack runs only when a hide completes.
            MGUI.UIGoBackCallBack();
            OnDoneWaitTransition();
        }

        // This is cleared on every call, including calls where vState is neither Showing nor
        // Hiding.
        MGUI.InTransition = false;
    }

    protected virtual void OnLayOuting()
    {
    }

    public void LayOuting()
    {
        // LayOuting can be called before Init, which then initialises on demand. Layout can still
        // be null afterwards for objects that never assign one.
        if (this.Layout == null) Init();
        if (this.Layout != null)
            this.Layout.DoLayout();
        OnLayOuting();
        if (Adapter != null && !String.IsNullOrEmpty(Adapter.Name))
            gameObject.name = "_  " + Adapter.Name;
        TurnVisible();
    }

    protected virtual void OnTurnVisible()
    {
    }

    public void TurnVisible()
    {
        OnTurnVisible();
    }

    protected virtual void OnReSet()
    {
    }

    public void ReSet()
    {
        if (Adapter != null)
            Adapter.ReSet();
        if (Layout != null)
            Layout.ReSet();
        OnReSet();
    }

    protected virtual void OnDestruct()
    {
        
    }

    /// <summary>
    /// Destruct and DoDestruct both only call OnDestruct. The base OnDestruct does nothing, so
    /// destroying the GameObject is left to overrides such as the one in GO_BarsItem.
    /// </summary>
    public void Destruct()
    {
        OnDestruct();
    }

    public void DoDestruct()
    {
        OnDestruct();
    }

    protected virtual void OnFreze()
    {
        
    }

    public void Freze(bool keepBG)
    {
        // Calls made while already frozen are ignored, so the states saved by the first call are
        // the ones UnFreze restores.
        if (!frozen)
        {
            frozen = true;
            contentGrWasActive = ContentGr.activeSelf;
            ContentGr.SetActive(false);
            // transGrWasActive is updated only when a Trans exists; otherwise it keeps its
            // previous value.
            if (Trans != null)
                transGrWasActive = Trans.GrTransObj.activeSelf;
            // With keepBG true, the transition object keeps its current active state. It is still
            // restored from the saved value on UnFreze.
            if (!keepBG && Trans != null)
            {
                Trans.GrTransObj.SetActive(false);
            }
            OnFreze();
        }
    }

    protected virtual void OnUnFreze()
    {
    }

    public void UnFreze()
    {
        // There is no frozen guard here. Without a prior Freze, UnFreze restores whatever states
        // were saved last, which are false by default.
        frozen = false;
        ContentGr.SetActive(contentGrWasActive);
        if (Trans != null)
        {
            Trans.GrTransObj.SetActive(transGrWasActive);
        }
        OnUnFreze();
    }
}

public abstract class Layout
{
    internal GraphicalObject GO;

    protected Layout()
    {
    }

    protected virtual void OnDoLayout()
    {
    }

    public void DoLayout()
    {
        OnDoLayout();
    }

    protected virtual void OnInitLayout()
    {
    }

    public void InitLayout()
    {
        OnInitLayout();
    }

    protected virtual void OnReSet()
    {
    }

    public void ReSet()
    {
        OnReSet();
    }
}

public class Layout_Grid_Paged : MonoBehaviour
{
    public Layout_Grid_Paged()
    {
    }

    void Start()
    {
    }

    void Update()
    {
    }
}

#region Tickets

/// <summary>
/// Stacks prefix objects and then item cells downward from posStart. When the running height passes
/// the screen height, it starts a new column 300 units along x with a cloned background. It reports
/// where the stack ends in posEnd.
/// </summary>
public class Layout_Ticket : Layout
{
    public int padItem;
    public GameObject itemPrefab;
    public Transform[] PrefixObjs;
    public Vector2 posStart;
    public Vector2 posEnd;
    //
    public List<GraphicalObject> go_Items = new List<GraphicalObject>();
    public List<UISprite> bgs = new List<UISprite>();

    public Layout_Ticket()
    {
    }

    protected virtual void OnOnInitLayout()
    {
    }

    protected override void OnInitLayout()
    {
        itemPrefab.SetActive(false);
    }

    protected virtual void OnOnDoLayout()
    {
    }

    protected override void OnDoLayout()
    {
        OnOnDoLayout();
    }

    protected virtual void OnCreateCellObjects()
    {
    }

    public void CreateCellObjects()
    {
        for (int i = 0; i < go_Items.Count; i++)
        {
            go_Items[i].Destruct();
        }
        go_Items.Clear();
        OnCreateCellObjects();
    }

    protected virtual void OnReArrange()
    {
    }

    public void ReArrange()
    {
        // The ticket's own transform moves to posStart, and everything below is placed relative to
        // it, starting padItem below the top.
        MT.VecPos2(this.GO.transform, posStart.x, posStart.y);
        float NeededHeight = 0;

        Vector2 itemPos = Vector2.zero;

        itemPos.y -= padItem;
        NeededHeight += padItem;

        for(int i = 0; i < PrefixObjs.Length; i++)
        {
            MT.VecPos(PrefixObjs[i], 2, itemPos.y);
            // Each prefix object uses its NGUI bounds height plus padItem. For example, a 50-tall
            // prefix with padItem 5 moves itemPos down by 55.
            float Size = (NGUIMath.CalculateRelativeWidgetBounds(PrefixObjs[i]).size.y + padItem);
            itemPos.y -= Size;
            NeededHeight += Size;
        }

        for(int i = 0; i < go_Items.Count; i++)
        { 
            MT.VecPos2(go_Items[i].transform, itemPos.x, itemPos.y);
            var layC = go_Items[i].Layout as LayoutCell;
            layC.DoLayout();
            NeededHeight += layC.Size.y + padItem;

            // Both the ticket's start height and everything stacked so far count toward the limit.
            // For example, if MGUI.whl.height is 800, the limit is an absolute value above 810, so
            // posStart.y 0 with NeededHeight 820 wraps.
            if(ExceedHeightLimit(posStart.y - NeededHeight)) // surpasses panel height, move left and rearrange from top
            {
                // When the first item already overflows, the whole ticket shifts 300 units along x
                // and restarts at y 0. NeededHeight keeps its value.
                if (i == 0) // huge item such as prefix only
                {
                    posStart.x += 300;
                    posStart.y = 0;
                    MT.VecPos2(GO.transform, posStart.x, posStart.y);
                }
                else // move left side only, the needed size remain
                {
                    // A later item opens a new column. The item is placed at the ticket
                    // transform's current y with the sign flipped, and NeededHeight restarts from
                    // this item's height alone.
                    float previousy = this.GO.transform.localPosition.y;
                    itemPos.x += 300;
                    itemPos.y = previousy * -1;
                    posStart.x += 300;
                    posStart.y = 0;
                    NeededHeight = layC.Size.y;
                    MT.VecPos2(go_Items[i].transform, itemPos.x, itemPos.y);
                    // The last background is stretched to the screen height plus 200 and then
                    // cloned for the new column, 30 units above the moved item. bgs therefore
                    // needs at least one entry, and so does the final sizing after the loop.
                    bgs[bgs.Count - 1].height = MGUI.whl.height + 200;
                    var bg = NGUITools.AddChild(GO.gameObject, bgs[bgs.Count-1].gameObject).GetComponent<UISprite>();
                    MT.VecPos2(bg.transform, itemPos.x, itemPos.y + 30);
                    bgs.Add(bg);
                }
            }

            itemPos.y -= layC.Size.y + padItem;
        }

        itemPos.y -= padItem;
        NeededHeight += padItem;

        // posEnd keeps posStart's x, including any column shift, and lies NeededHeight lower.
        // Layout_TicketsGrid reads it after each ticket's DoLayout to place the next ticket.
        posEnd = posStart;
        posEnd.y = posStart.y - NeededHeight;

        // Once more than one column exists, the last background gets 35 extra units on top of the
        // needed height.
        bgs[bgs.Count - 1].height = bgs.Count > 1 ? (int)NeededHeight + 35 : (int)NeededHeight;
        OnReArrange();
    }

    bool ExceedHeightLimit(float valueY)
    {
        return Mathf.Abs(valueY) > (MGUI.whl.height + 10);
    }

    protected virtual void OnOnReSet()
    {
    }

    /// <summary>
    /// A reset destroys the item GameObjects directly. CreateCellObjects, by contrast, only calls
    /// each item's Destruct, which runs OnDestruct.
    /// </summary>
    protected override void OnReSet()
    {
        for (int i = 0; i < go_Items.Count; i++)
        {
            UnityEngine.Object.Destroy(go_Items[i].gameObject);
        }
        go_Items.Clear();
        OnOnReSet();
    }
}

public class Layout_TicketsGrid : Layout
{
    /// <summary>
    /// This is a static copy of the margin from the grid that most recently ran OnInitLayout.
    /// </summary>
    public static int sMargin;
    public int margin;
    public int padTickets;
    public GameObject TicketPrefab;
    public GameObject ItemPrefab;
    public GameObject TicketParent;
    public List<GraphicalObject> go_Tickets = new List<GraphicalObject>();

    public Layout_TicketsGrid()
    {
    }

    protected virtual void OnOnInitLayout()
    {
    }

    protected override void OnInitLayout()
    {
        sMargin = margin;
        ItemPrefab.SetActive(false);
        TicketPrefab.SetActive(false);
    }

    protected virtual void OnOnDoLayout()
    {
    }

    protected override void OnDoLayout()
    {
        OnOnDoLayout();
    }

    protected virtual void OnCreateCellObjects()
    {
    }

    public void CreateCellObjects()
    {
        for (int i = 0; i < go_Tickets.Count; i++)
        {
            go_Tickets[i].DoDestruct();
        }

        go_Tickets.Clear();

        OnCreateCellObjects();
    }

    protected virtual void OnReArrange()
    {
    }

    public void ReArrange()
    {
        // This places the ticket parent at the top-left of the screen area, inset by margin. For
        // example, with MGUI.whl at 1000x800 and margin 10, it goes to (-490, 390).
        MT.VecPos2(TicketParent.transform, MGUI.whl.width * -0.5f + margin, MGUI.whl.height * 0.5f - margin);

        Vector2 last = Vector2.zero;
        for (int i = 0; i < go_Tickets.Count; i++)
        {
            var layT = go_Tickets[i].Layout as Layout_Ticket;
            // Each ticket starts where the previous one ended, moved down by margin. The first
            // ticket starts at (0, 0).
            layT.posStart = last;
            layT.DoLayout();
            last = layT.posEnd;
            last.y -= margin;
        }
        OnReArrange();
    }

    protected virtual void OnOnReSet()
    {
    }

    protected override void OnReSet()
    {
        for (int i = 0; i < go_Tickets.Count; i++)
        {
            UnityEngine.Object.Destroy(go_Tickets[i].gameObject);
        }
        go_Tickets.Clear();
        OnOnReSet();
    }

}
#endregion

#region Lists

public class LayoutCell : Layout
{
    public Vector2 Size;

    public LayoutCell()
    {
    }

    protected virtual void OnOnDoLayout()
    {
    }

    protected override void OnDoLayout()
    {
        OnOnDoLayout();
    }
}

[Serializable]
public class LayoutList : Layout
{
    internal UIScrollView scroll;

    public int Padding;
    internal int NeededCellCount;
    public GameObject CellPrefab;
    public GameObject CellParent;
    public Transform[] PrefixObjs;
    public Transform[] SurFixObjs;
    internal bool DontSpawnNewCells;

    public List<GraphicalObject> Cells = new List<GraphicalObject>();
    /// <summary>
    /// These flags are passed to NGUIMath.CalculateRelativeWidgetBounds for each group: index 0 for
    /// prefix objects, 1 for cells and 2 for suffix objects.
    /// </summary>
    public bool[] calculateInActiveObjs = new bool[3];
    /// <summary>
    /// With true, positions run downward as negative y values. With false, they run upward as
    /// positive y values.
    /// </summary>
    public bool TopToBot = true;

    public LayoutList()
    {
    }

    protected virtual void OnOnInitLayout()
    {
    }

    protected override void OnInitLayout()
    {
        CellPrefab.SetActive(false);
        OnOnInitLayout();
    }

    protected virtual void OnOnDoLayout()
    {
    }

    protected override void OnDoLayout()
    {
        for (int i = 0; i < PrefixObjs.Length; i++)
        {
            PrefixObjs[i].gameObject.SetActive(true);
        }

        for (int i = 0; i < SurFixObjs.Length; i++)
        {
            SurFixObjs[i].gameObject.SetActive(true);
        }
        OnOnDoLayout();
    }

    protected virtual void OnCreateCellObjects()
    {
    }

    public virtual void CreateCellObjects()
    {
        // When DontSpawnNewCells is set, both the scroll reset and the spawning are skipped, but
        // OnCreateCellObjects still runs.
        if (!DontSpawnNewCells)
        {
            if (scroll == null)
            {
                scroll = GO.ContentGr.GetComponent<UIScrollView>();
            }
            scroll.ResetPosition();

            // New cells are appended to Cells. Earlier cells remain unless OnReSet cleared them
            // first. The count comes from NeededCellCount, which OnReSet sets to zero.
            for (int i = 0; i < NeededCellCount; i++)
            {
                GraphicalObject go = NGUITools.AddChild(CellParent, CellPrefab).GetComponent<GraphicalObject>();
                go.gameObject.SetActive(true);
                Cells.Add(go);
            }
        }
        OnCreateCellObjects();
    }

    protected virtual void OnReArrange()
    {
    }

    public void ReArrange()
    {
        // Worked example with Padding 10, TopToBot true, a 40-tall prefix and a 60-tall cell: the
        // prefix goes to -10, the cell to -60, and the next object would go to -130.
        float newY = TopToBot ? -Padding : Padding;
        int amount = 0;

        for (int i=0;i<PrefixObjs.Length;i++)
        {
            MT.VecPos(PrefixObjs[i], 2, newY);
            amount = Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(PrefixObjs[i], calculateInActiveObjs[0]).size.y);
            newY = TopToBot ? newY - amount - Padding : newY + amount + Padding;
        }

        for (int i = 0; i < Cells.Count; i++)
        {
            MT.VecPos(Cells[i].transform, 2, newY);
            amount = Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(Cells[i].transform, calculateInActiveObjs[1]).size.y);
            newY = TopToBot ? newY - amount - Padding : newY + amount + Padding;
        }

        for (int i = 0; i < SurFixObjs.Length; i++)
        {
            MT.VecPos(SurFixObjs[i], 2, newY);
            amount = Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(SurFixObjs[i], calculateInActiveObjs[2]).size.y);
            newY = TopToBot ? newY - amount - Padding : newY + amount + Padding;
        }

        if (scroll == null)
        {
            scroll = GO.ContentGr.GetComponent<UIScrollView>();
        }
        scroll.ResetPosition();

        OnReArrange();
    }

    protected virtual void OnOnReSet()
    {
    }

    protected override void OnReSet()
    {
        for (int i = 0; i < PrefixObjs.Length; i++)
        {
            PrefixObjs[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < SurFixObjs.Length; i++)
        {
            SurFixObjs[i].gameObject.SetActive(false);
        }

        // NeededCellCount is zeroed, so a later CreateCellObjects spawns nothing until a new count
        // is set.
        NeededCellCount = 0;
        for (int i = 0; i < Cells.Count; i++)
        {
            UnityEngine.Object.Destroy(Cells[i].gameObject);
        }
        Cells.Clear();
        OnOnReSet();
    }
}

public class LayoutGrid : Layout
{
    public LayoutGrid()
    {
    }

    protected override void OnDoLayout()
    { }
}

public class LayoutGridFixed : Layout
{
    public Rect GridRect;
    public int Margin, Padding;
    public Vector2 SplitCount;
    public GameObject CellPrefab;
    public GameObject CellParent;
    internal Vector2 prefabSize;

    public List<GraphicalObject> Cells = new List<GraphicalObject>();

    public LayoutGridFixed()
    {
    }

    protected virtual void OnOnInitLayout()
    {
    }

    protected override void OnInitLayout()
    {
        CellPrefab.SetActive(false);
    }

    protected virtual void OnOnDoLayout()
    {
    }

    protected override void OnDoLayout()
    {
        OnOnDoLayout();
    }

    protected virtual void OnCreateCellObjects()
    {
    }

    public void CreateCellObjects()
    {
        // The prefab is initialised and its widget resized before any cloning, so every clone
        // inherits the computed size.
        CellPrefab.GetComponent<GraphicalObject>().Init();
        // The cell width is the grid width minus two margins and the gaps between columns, divided
        // by the column count. For example, width 1010, Margin 20, Padding 10 and 4 columns give
        // (1010-40-30)/4 = 235.
        prefabSize.x = (GridRect.width - (Margin * 2) - (Padding * (SplitCount.x - 1))) / SplitCount.x;
        prefabSize.y = (GridRect.height - (Margin * 2) - (Padding * (SplitCount.y - 1))) / SplitCount.y;
        var widget = CellPrefab.GetComponent<UIWidget>();
        widget.width = Mathf.RoundToInt(prefabSize.x);
        widget.height = Mathf.RoundToInt(prefabSize.y);

        // When fewer cells exist than the grid has slots, a full set of SplitCount.x*SplitCount.y
        // cells is added alongside the existing ones.
        if (Cells.Count < SplitCount.x * SplitCount.y)
        {
            for (int i = 0; i < SplitCount.x * SplitCount.y; i++)
            {
                GraphicalObject go = NGUITools.AddChild(CellParent, CellPrefab).GetComponent<GraphicalObject>();
                go.gameObject.SetActive(true);
                Cells.Add(go);
            }
        }
        OnCreateCellObjects();
    }

    public void FindSplitCount()
    {
        var widget = CellPrefab.GetComponent<UIWidget>();
        prefabSize = new Vector2(widget.width, widget.height);
        // The padding term uses the current SplitCount. For example, after OnReSet zeroes it, a
        // width of 1000 with Margin 20, Padding 10 and a 200-wide prefab gives
        // floor((1000-40+10)/200) = 4 columns.
        SplitCount.x = Mathf.FloorToInt((GridRect.width - (Margin * 2) - (Padding * (SplitCount.x - 1))) / prefabSize.x);
        SplitCount.y = Mathf.FloorToInt((GridRect.height - (Margin * 2) - (Padding * (SplitCount.y - 1))) / prefabSize.y);
    }

    protected virtual void OnReArrange()
    {
    }

    public void ReArrange()
    {
        // Cells start at the grid's top-left corner, inset by Margin. The grid's x and y are
        // treated as its centre.
        Vector2 newpos = new Vector2(GridRect.x + (GridRect.width * -.5f) + Margin, GridRect.y + (GridRect.height * .5f) - Margin);
        int j = 1;

        for (int i = 0; i < Cells.Count; i++)
        {
            Cells[i].transform.localPosition = newpos;

            // j counts the cells placed in the current row. After SplitCount.x cells, the position
            // returns to the left edge and moves down one cell height plus Padding.
            if (j < SplitCount.x)
            {
                j += 1;
                newpos.x += prefabSize.x + Padding;
            }
            else
            {
                j = 1;
                newpos.x = GridRect.x + (GridRect.width * -.5f) + Margin;
                newpos.y -= prefabSize.y + Padding;
            }

            // Positions are rounded to whole units after each step, so fractional cell sizes do
            // not accumulate.
            newpos.x = Mathf.RoundToInt(newpos.x);
            newpos.y = Mathf.RoundToInt(newpos.y);
        }
        OnReArrange();
    }

    protected virtual void OnOnReSet()
    {
    }

    protected override void OnReSet()
    {
        // SplitCount is zeroed on reset, so it has to be set again, or found with FindSplitCount,
        // before the next CreateCellObjects.
        SplitCount = Vector2.zero;
        for (int i = 0; i < Cells.Count; i++)
        {
            UnityEngine.Object.Destroy(Cells[i].gameObject);
        }
        Cells.Clear();
        OnOnReSet();
    }
}

#endregion

/// <summary>
/// Loads, previews, saves and reverts one app setting whose float value lives in adapter.curValue
/// and is stored in PlayerPrefs under adapter.namekey.
/// </summary>
public abstract class SettingExecutioner : MonoBehaviour
{
    internal GO_AppSettings goAppSetting;

    internal Adapter_AppSettingsCell adapter;
    /// <summary>
    /// This flag is static, so it is shared by all executioners and reflects whichever one ran Init
    /// last.
    /// </summary>
    public static bool HasKey = false;
    public bool changed;
    public float initialValue;

    protected SettingExecutioner()
    {
    }

    protected virtual void OnPreInit()
    {
    }

    protected virtual void OnPostInit()
    {
    }

    public void Init()
    {
        // A GO_AppSettings component is expected on the same GameObject. adapter must be assigned
        // by the time OnPreInit returns, because it is read right after.
        goAppSetting = this.gameObject.GetComponent<GO_AppSettings>();

        OnPreInit();

        HasKey = PlayerPrefs.HasKey(adapter.namekey);
        if (HasKey)
        {
            adapter.curValue = PlayerPrefs.GetFloat(adapter.namekey);
        }
        else
        {
            adapter.curValue = adapter.defaultValue;
        }
        // This value is captured after loading, so RevertChangedSetting returns to the stored
        // value or the default.
        initialValue = adapter.curValue;

        OnPostInit();
    }

    protected virtual void OnPreview()
    {
    }

    public void PreviewSetting()
    {
        // The change is flagged on both the screen adapter and this executioner, and then the
        // screen's list refreshes its visuals.
        goAppSetting.adapter.changed = changed = true;

        goAppSetting.layoutL.UpdateVisual();

        OnPreview();
    }

    protected virtual void OnReset()
    {
    }

    public void ResetSetting()
    {
        adapter.curValue = adapter.defaultValue;
        // Unlike a preview, a reset writes the default to PlayerPrefs immediately.
        PlayerPrefs.SetFloat(adapter.namekey, adapter.curValue);
        changed = false;
        OnReset();
    }

    protected virtual void OnApply()
    {
    }

    public void ApplySetting()
    {
        if (changed)
        {
            // PlayerPrefs is written only if something changed since the last apply, reset or
            // revert. OnApply runs in either case.
            PlayerPrefs.SetFloat(adapter.namekey, adapter.curValue);
        }
        changed = false;
        OnApply();
    }

    protected virtual void OnRevertChanged()
    {
    }

    public void RevertChangedSetting()
    {
        // A revert restores the value loaded at Init without writing to PlayerPrefs.
        adapter.curValue = initialValue;
        OnRevertChanged();
        changed = false;
    }
}
