/*
 * Drives a horizontally paged grid that keeps three pages of pooled entities (previous, current,
 * next) side by side and recycles the block that scrolls out of view. OnInit sizes the grid from
 * the screen and the entity minimum size, lays the three blocks out one page stride apart and
 * binds data. DoMoveNextPage and DoMovePrevPage only set a target x and queue steps; LateUpdate
 * eases gridParent toward that target and calls RePositionEntInPages to move and rebind a block as
 * pages are crossed. OnDraggedByEntity and CheckDraggedPos handle dragging, and LockMove pauses
 * the easing. Paging state is static, so it is shared per closed generic type and reached through
 * the single instance s.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// There can be only one MCPage
/// </summary>
public abstract class MCPage<T, B> : MCView<T, B> where B : MCPage<T, B>
{
    #region Variables
    /// <summary>
    /// Hooks for the subclass, each called from the matching override below after the shared page
    /// work, except OnOnShowData, which runs before the navigation buttons are updated.
    /// </summary>
    protected abstract void OnOnInit();
    protected abstract void OnOnShow();
    protected abstract void OnOnHide();
    protected abstract void OnOnDoneTransition();
    protected abstract void OnOnBindData();
    protected abstract void OnOnReArrange();
    protected abstract void OnOnShowData();
    /// <summary>
    /// Called at the end of RePositionEntInPages, after a block has been moved and rebound, and
    /// only when a direction was given.
    /// </summary>
    protected abstract void OnRePositionEntInPages();

    //Inspector Components
    public Camera BGCam;
    public Color BgColor;
    public UIRoot uiRoot;
    public PageIndicator pageIndicator;
    public UIPlayAnimation playAnim;
    public Animation pageAnim;
    public Transform gridParent;
    /// <summary>
    /// Runs at the start of OnInit right after wide is read and before any sizing, so padding
    /// values it sets are used by the layout that follows.
    /// </summary>
    protected virtual void OnOnPreInit() { ;}
    public GameObject buttOpenListGroup;            //this objectivamente must not exist, very bad design
    public KBSearch kbSearch;

    [SerializeField]
    public float FlipSpeed = 20;
    public float smoothTimeA = 0.2f;
    public float smoothTimeB = 0.1f;
    public UIWidget whl;
    public int padTop = 0;
    public int padBot;
    public int padRight;
    public int wide;
    /// <summary>
    /// Fractions of the available width and height used for the first estimate of col and row in
    /// OnInit; the estimate is rounded, so it can overshoot and is then trimmed.
    /// </summary>
    private float FillX = 0.85f;
    private float FillY = 0.80f;

    //REference
    public static int col = 4;
    /// <summary>
    /// col and row are static, so there is one grid shape per closed generic type; OnInit replaces
    /// these defaults.
    /// </summary>
    public static int row = 6;
    /// <summary>
    /// With fewer than 2 pages, paging is refused and navigation is hidden.
    /// </summary>
    public static int pagesCount = 0;
    public static int curPage = 0;
    public Vector2 entSize = new Vector2();
    /// <summary>
    /// Three pages' worth of entities (previous, current, next), set in OnInit.
    /// </summary>
    public static int visibleEntCount = 0;
    /// <summary>
    /// Index into CurrentRefsGroup of the first item on the current page; it moves by ItemsInAPage
    /// each time a block is recycled.
    /// </summary>
    public static int firstVisibleDBRef = -1;

    public static T[] CurrentRefsGroup;

    /// <summary>
    /// Start indices into Entities of the three blocks; they rotate in RePositionEntInPages, so the
    /// current block is not always the middle range of the list.
    /// </summary>
    public static int firstObjCurPage;
    public static int firstObjPrevPage = 0;
    public static int firstObjNextPage;
    public GameObject buttPageNext;
    public GameObject buttPagePrev;
    #region Transition Parameters
    /// <summary>
    /// While true, LateUpdate does not ease the grid.
    /// </summary>
    private static bool lockMove;
    /// <summary>
    /// Offset of the grid from lastParentPos captured when LockMove is released at rest; LateUpdate
    /// adds it into the distance used to count remaining pages.
    /// </summary>
    private static float draggAdd = 0;
    /// <summary>
    /// 1 for next, -1 for previous, 0 when a move was refused; a move already in flight only
    /// accepts further presses in the same direction.
    /// </summary>
    public static int moveDirection = 0;
    /// <summary>
    /// lastParentPos is the x the grid last settled at and targetParentPos where it is heading;
    /// they differ exactly while moving.
    /// </summary>
    public static float lastParentPos = 0;
    public static float targetParentPos = 0;
    public static bool needReposition = false;
    /// <summary>
    /// Each accepted press adds one; LateUpdate consumes them mid-flight and clears them on
    /// arrival.
    /// </summary>
    private static int steps = 0;       //Needed for moving faster than normal speed

    /// <summary>
    /// Set by ResolutionChanged so the next OnInit resizes the already pooled entities, not just
    /// the prefab.
    /// </summary>
    public bool needResizeAfterResolution = false;
    #endregion
    #endregion

    #region Getters

    /// <summary>
    /// For example, 4 columns by 6 rows gives 24, and three blocks of 24 are pooled.
    /// </summary>
    public int ItemsInAPage
    {
        get { return col * row; }
    }
    #endregion
    #region Base Mechanic Frames

    //InitFrame
    protected override void OnInit()
    {
        wide = whl.width;
        OnOnPreInit();
        Vector2 minSize = EntityPrefab.GetComponent<MCEntity<T>>().minSize;
        // Scales the minimum size by dpi * pixelSizeAdjustment / 2.54, pixels per centimetre
        // adjusted for the UI root; without a positive dpi a fixed factor of 80 is used.
        minSize *= MGUI.dpi > 0 ? MGUI.dpi * uiRoot.pixelSizeAdjustment / 2.54f : 80;
        float w = wide, h = whl.height - padTop - padBot;
        //Calculate visible entity counts on different directions
        col = Math.Max(1, (int)Mathf.Round(FillX * w / minSize.x));
        row = Math.Max(1, (int)Mathf.Round(FillY * h / minSize.y));
        // Rounding can exceed the space, so columns and rows are trimmed until they fit, never
        // below 1. Example: w 1000 and minSize.x 200 give round(4.25) = 4, and 4 * 200 fits, so
        // col stays 4 and entSize.x becomes 250.
        while (col > 1 && (col * minSize.x) > w) { col--; }
        while (row > 1 && (row * minSize.y) > h) { row--; }

        //Calculate entity size and reconstruct prefab
        entSize = new Vector2(wide / (float)col, (whl.height - padTop - padBot) / (float)row);
        // Three pages are pooled so the neighbours on each side are already laid out before a move
        // starts.
        visibleEntCount = ItemsInAPage * 3;
        EntityPrefab.GetComponent<MCEntity<T>>().ReSize(entSize);

        // Only grows the shared pool; extra entities from an earlier, larger layout are kept and
        // deactivated by the next loop.
        while (MCView<T, B>.Entities.Count < visibleEntCount)
        {
            GameObject entityObj = NGUITools.AddChild(EntityParent.gameObject, EntityPrefab);
            MCEntity<T> entity = entityObj.GetComponent<MCEntity<T>>();
            Entities.Add(entity);
        }
        for (int i = 0; i < MCView<T,B>.Entities.Count; i++)
        {
            MCView<T, B>.Entities[i].gameObject.SetActive(i < visibleEntCount);
        }

        // After a resolution change the existing entities are still sized for the old grid, so
        // every pooled entity is resized.
        if (needResizeAfterResolution)
        {
            for (int i = 0; i < Entities.Count; i++)
            {
                Entities[i].ReSize(entSize);
            }
            needResizeAfterResolution = false;
        }
        needResizeAfterResolution = false;

        // Blocks start at Entities indices 0, n and 2n for previous, current and next, with n =
        // row * col.
        curPage = 0;
        firstObjPrevPage = 0;
        firstObjCurPage = row * col;
        firstObjNextPage = 2 * firstObjCurPage;
        gridParent.localPosition = new Vector3(0, -padTop, 0);
        lastParentPos = targetParentPos = 0;

        //Relocate items
        int curRow = 0, curCol = 0, xpos = -1;
        // Data is bound before the entities are placed, and firstVisibleDBRef is reset to 0 only
        // afterwards.
        BindData();
        for (int i = 0; i < visibleEntCount; i++)
        {
            // xpos runs -1, 0, 1 for the three blocks, so blocks sit one stride of wide +
            // entSize.x / 3 apart with the current block at 0; e.g. wide 1000 and entSize.x 250
            // put the previous block at about -1083. Rows go downward from y 0.
            MT.VecPos2(Entities[i].transform, curCol * entSize.x + xpos * (wide + entSize.x/3), curRow * entSize.y * -1);
            if (curCol < col - 1)
            {
                curCol++;
            }
            else
            {
                curCol = 0;
                curRow++;
            }
            // Once a block's rows are filled, the next block starts.
            if (curRow > row - 1)
            {
                curRow = 0;
                xpos++;
            }
        }
        firstVisibleDBRef = 0;

        EntityParent.gameObject.SetActive(false);
        OnOnInit();
    }

    //MoveToFrame
    protected override void OnShow()
    {
        // With an animation, DoneTransition is not called here; without one the grid is shown and
        // the transition completes at once, which binds data through DoneTransition.
        if (playAnim != null)
        {
            playAnim.Play(true, false);
            OnOnShow();
        }
        else
        {
            gridParent.gameObject.SetActive(true);
            OnOnShow();
            DoneTransition();
        }
        BGCam.backgroundColor = BgColor;
    }

    //MoveFromFrame
    protected override void OnHide()
    {
        // Mirrors OnShow; the list-group button and page indicator are hidden in both branches.
        if (playAnim != null)
        {
            playAnim.Play(false, false);
            OnOnHide();
        }
        else
        {
            gridParent.gameObject.SetActive(false);
            OnOnHide();
            DoneTransition();
        }
        buttOpenListGroup.SetActive(false);
        pageIndicator.gameObject.SetActive(false);
    }

    //MoveOffFrame
    protected override void OnDoneTransition()
    {
        OnOnDoneTransition();
    }

    //BindFrame
    protected override void OnBindData()
    {
        //Get Data
        OnOnBindData();
    }

    //RePositionFrame
    protected override void OnReArrange()
    {
        OnOnReArrange();
    }

    //ShowFrame
    protected override void OnShowData()
    {
        loadingIndicator.SetActive(false);
        OnOnShowData();
        // The next and previous buttons and the indicator appear only when there is more than one
        // page.
        bool hasMorePage = (pagesCount > 1);
        buttPageNext.SetActive(hasMorePage);
        buttPagePrev.SetActive(hasMorePage);
        pageIndicator.gameObject.SetActive(pagesCount > 1);
        pageIndicator.Cur = curPage;
    }
    #endregion

    #region Moving Functions
    public void MoveNextPage()
    {
        MCPage<T, B>.DoMoveNextPage();
    }

    public static void DoMoveNextPage()
    {
        //Can't do transition on a hidden layout
        if (vState != ViewState.Shown) { return; }
        // Acts only on a shown view. A press during a move in the same direction extends it by one
        // more page, and a press during a move the other way is ignored without feedback. At the
        // last page at rest, it plays the refusal animation.
        if (pagesCount < 2)
        {
            moveDirection = 0;
            s.pageAnim.PlayQueued("PageCannotMoveNext", QueueMode.PlayNow);
        }
        else
        if (curPage < pagesCount - 1 
            && (!s.moving || moveDirection == 1))
        {
            curPage++;
            // The target x is minus the page index times the stride; e.g. page 2 with wide 1000
            // and entSize.x 250 gives about -2166.67.
            targetParentPos = -curPage * (s.wide + s.entSize.x/3);
            steps++;
            moveDirection = 1;
            needReposition = true;
            s.pageIndicator.Cur = curPage;
        }
        else if(!s.moving)
        {
            moveDirection = 0;
            s.pageAnim.PlayQueued("PageCannotMoveNext", QueueMode.PlayNow);
        }
    }

    public void MovePrevPage()
    {
        MCPage<T, B>.DoMovePrevPage();
    }

    public static void DoMovePrevPage()
    {
        //Can't do transition on a hidden layout
        if (vState != ViewState.Shown) { return; }
        // Mirrors DoMoveNextPage, stopping at page 0.
        if (pagesCount < 2)
        {
            moveDirection = 0;
            s.pageAnim.PlayQueued("PageCannotMovePrev", QueueMode.PlayNow);
        }
        else if (curPage > 0
            && (!s.moving || moveDirection == -1))
        {
            curPage--;
            targetParentPos = -curPage * (s.wide + s.entSize.x / 3);
            steps++;
            moveDirection = -1;
            needReposition = true;
            s.pageIndicator.Cur = curPage;
        }
        else if(!s.moving)
        {
            moveDirection = 0;
            s.pageAnim.PlayQueued("PageCannotMovePrev", QueueMode.PlayNow);
        }
    }

    //Go back when no moving detected and not arrive at
    public bool isGoBack { get  { return (targetParentPos == lastParentPos) && (targetParentPos != gridParent.localPosition.x); } }
    /// <summary>
    /// Holds from an accepted page press until LateUpdate sets lastParentPos on arrival; a drag
    /// alone never makes it true.
    /// </summary>
    public bool moving { get { return targetParentPos != lastParentPos; } }

    public bool LockMove
    {
        get { return lockMove; }
        set
        {
            // A lock request during a move is ignored. Locking at rest clears draggAdd, and
            // unlocking at rest records how far the grid has been dragged from its rest x.
            if (moving && value)
                return; //Not responsive
            if (!moving)
                draggAdd = value ? 0 : gridParent.localPosition.x - lastParentPos;
            lockMove = value;
        }
    }

    /// <summary>
    /// Returns to page 0 with all motion state cleared, lays out the three blocks the same way
    /// OnInit does, then rebinds data; it works through s, so it acts on the registered instance.
    /// </summary>
    public static void ResetDisplay()
    {
        steps = 0;
        needReposition = false;
        lastParentPos = 0;
        targetParentPos = 0;
        draggAdd = 0;
        moveDirection = 0;
        MT.VecPos(s.gridParent.transform, 1, 0);
        curPage = 0;
        firstObjPrevPage = 0;
        firstObjCurPage = row * col;
        firstObjNextPage = 2 * firstObjCurPage;
        s.pageIndicator.Cur = 0;

        int curRow = 0, curCol = 0, xpos = -1;
        for (int i = 0; i < visibleEntCount; i++)
        {
            MT.VecPos2(Entities[i].transform, curCol * s.entSize.x + xpos * s.wide + xpos * s.entSize.x / 3, curRow * s.entSize.y * -1);
            if (curCol < col - 1)
                curCol++;
            else
            {
                curCol = 0;
                curRow++;
            }
            if (curRow > row - 1)
            {
                curRow = 0;
                xpos++;
            }
        }
        firstVisibleDBRef = 0;
        lockMove = false;
        
        s.BindData();
    }
    public void LateUpdate()
    {
        // While locked, the grid stays where it was left.
        if (LockMove)	//How annoying can this be
            return;

        /// Do Move Transition
        if (gridParent.localPosition.x != targetParentPos)
        {
            // whldif > 0 means the grid is right of its target, heading to a later page, so dir
            // becomes 1.
            float whldif = gridParent.localPosition.x - targetParentPos;
            float ampDif = Mathf.Abs(whldif + draggAdd);
            float seperateDif = Mathf.Abs(whldif);
            float unitWide = (whl.width + entSize.x/3);		//seperate width
            // numPage counts the remaining page strides, rounded up and including draggAdd;
            // ampSpeed is that many strides in units.
            float numPage = Mathf.Ceil(ampDif / (whl.width + entSize.x/3));
            float ampSpeed = unitWide * numPage;
            float initSpeed = unitWide * 2;
            float decSpeed = unitWide * 0.5f;
            float dir = whldif > 0 ? 1 : (whldif < 0 ? -1 : 0);
            // Speed per second follows a parabola over the position within the current stride:
            // with frac = (seperateDif % unitWide) / unitWide it is 2.5 strides/s at frac 0.5 and
            // 0.5 strides/s at frac 0 or 1. With unitWide 1000, frac 0.25 gives 2500 - 2000 *
            // 0.0625 / 0.25 = 2000 units/s.
            float targetUnitPos = (initSpeed + decSpeed) - initSpeed * Mathf.Pow((seperateDif % unitWide) / unitWide - 0.5f, 2) / 0.25f;
            if (whldif > 0)
            {
                // The step is clamped so the grid never passes the target.
                targetUnitPos = gridParent.localPosition.x - targetUnitPos * Time.deltaTime;
                if (targetUnitPos < targetParentPos) 
                    targetUnitPos = targetParentPos;
                
            }
            else
            {
                targetUnitPos = gridParent.localPosition.x + targetUnitPos * Time.deltaTime;
                if (targetUnitPos > targetParentPos) 
                    targetUnitPos = targetParentPos;
            }
            MT.VecPos(gridParent, 1, targetUnitPos);


            // When fewer strides remain than queued steps, one block is recycled mid-flight.
            // Example: two quick next presses give steps 2; once at most one stride remains,
            // ampSpeed / width is about 1.08 for entSize.x 250 and width 1000, which is below 2. A
            // block moves then, and needReposition stays set for the last block at arrival.
            if (moving && ampSpeed / whl.width < steps)
            {
                steps--;
                RePositionEntInPages(dir);
                if (steps > 0) needReposition = true;
                else needReposition = false;
            }
            // On arrival, any pending recycle runs, the queued state clears and lastParentPos
            // catches up, which ends moving.
            if (targetUnitPos == targetParentPos)
            {
                if (needReposition)
                    RePositionEntInPages(dir);
                draggAdd = 0;
                steps = 0;

                lastParentPos = targetParentPos;
            }
        }
    }
    /// <summary>
    /// The parameter shadows the static moveDirection, and LateUpdate passes the sign of the
    /// remaining distance. The flag is cleared first, so each setting of needReposition yields at
    /// most one recycle.
    /// </summary>
    public void RePositionEntInPages(float moveDirection)
    {
        if (!needReposition)
            return;
        needReposition = false;
        if (moveDirection != 0)
        {
            int max = 0;
            if (moveDirection == 1) // Next Page
            {
                // Moving forward, the previous block jumps three strides right to become the new
                // next block, and the start indices rotate, e.g. (0, 24, 48) becomes (24, 48, 0).
                max = firstObjPrevPage + ItemsInAPage;	//Infinite: Reposition prev objs to next page
                for (int i = firstObjPrevPage; i < max; i++)
                {
                    MT.VecAdd(Entities[i].transform, 1, 3 * (wide + entSize.x / 3));
                }

                int tmpPos = firstObjPrevPage;
                firstObjPrevPage = firstObjCurPage;
                firstObjCurPage = firstObjNextPage;
                firstObjNextPage = tmpPos;
                // ---------Refresh Display Content
                firstVisibleDBRef += ItemsInAPage;
                // The new next block shows the items one page after the current one; e.g. with 24
                // per page, the first move binds refs 48 to 71. Slots past the end of
                // CurrentRefsGroup get default(T).
                int tagRef = firstVisibleDBRef + ItemsInAPage;
                for (int i = firstObjNextPage; i < firstObjNextPage + ItemsInAPage; i++)
                {
                    if (tagRef < CurrentRefsGroup.Length)
                    {
                        Entities[i].BindDBRef(CurrentRefsGroup[tagRef]);
                        Entities[i].LoadIMG(true);
                    }
                    else
                    {
                        Entities[i].BindDBRef(default(T));
                    }
                    tagRef++;
                }
            }
            else // Previous Page
            {
                // Moving back mirrors this, shifting the next block three strides left.
                max = firstObjNextPage + ItemsInAPage;
                for (int i = firstObjNextPage; i < max; i++)
                {
                    MT.VecAdd(Entities[i].transform, 1, -3 * (wide + entSize.x / 3));
                }

                int tmpPos = firstObjNextPage;
                firstObjNextPage = firstObjCurPage;
                firstObjCurPage = firstObjPrevPage;
                firstObjPrevPage = tmpPos;
                // ---------Refresh Display Content
                firstVisibleDBRef -= ItemsInAPage;
                int tagRef = firstVisibleDBRef - ItemsInAPage;
                // On the first page there is no earlier page, so the moved block keeps its old
                // bindings.
                if (tagRef > -1)
                {
                    for (int i = firstObjPrevPage; i < firstObjPrevPage + ItemsInAPage; i++)
                    {
                        if (tagRef >= 0)
                        {
                            Entities[i].BindDBRef(CurrentRefsGroup[tagRef]);
                            Entities[i].LoadIMG(true);
                        }
                        else
                        {
                            Entities[i].BindDBRef(default(T));
                        }
                        tagRef++;
                    }
                }
            }

            OnRePositionEntInPages();
        }
    }
    #endregion
    #region Extra Functions
    //For inspector change
    public void ResolutionChanged()
    {
        // Init only runs from UnInitialized, so the state is forced back to it; vState here is the
        // static property, so it reads and writes the view held in s.
        needResizeAfterResolution = true;
        bool isShown = vState == ViewState.Shown;
        //Fake to execute again
        vState = ViewState.UnInitialized;
        Init();
        ResetDisplay();
        // Show is run again only if the view had been shown.
        if (isShown)
            Show();
    }
    public void OnDraggedByEntity(Vector2 delta)
    {
        if (moving) return;
        // Drag deltas are scaled by pixelSizeAdjustment, and a step that would reach a full page
        // width from the rest x is dropped.
        float reduceTo = gridParent.localPosition.x + delta.x * uiRoot.pixelSizeAdjustment;
        if (reduceTo >= lastParentPos + wide || reduceTo + wide <= lastParentPos) return;
        // Dragging left toward the next page is allowed only if one exists or the grid is
        // returning toward rest; dragging right likewise needs a previous page.
        if (delta.x < 0) {
            if (curPage < pagesCount - 1 || reduceTo > lastParentPos) {
                MT.VecAdd(gridParent, 1, (delta.x) * uiRoot.pixelSizeAdjustment);
            }
        }
        else if (delta.x > 0)
        {
            if (curPage > 0 || reduceTo < lastParentPos)
            {
                MT.VecAdd(gridParent, 1, (delta.x) * uiRoot.pixelSizeAdjustment);
            }
        }
    }
    /// <summary>
    /// If the grid sits more than half a page width from its target (over 500 for wide 1000,
    /// integer halved), it pages in the drag's direction; otherwise LateUpdate eases it back once
    /// unlocked.
    /// </summary>
    public void CheckDraggedPos()
    {
        if (moving) return;
        float dif = gridParent.localPosition.x - targetParentPos;
        if (Mathf.Abs(dif) > wide / 2)
        {
            if (dif > 0)
                DoMovePrevPage();
            else
                DoMoveNextPage();
        }
    }

    #endregion
}
