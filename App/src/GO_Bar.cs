/*
 * Drives a horizontally scrolling board of bar tickets for one printing group, where one ticket at
 * a time can be highlighted. On show it restores the staff member's last printing group from
 * PlayerPrefs, keyed by staff ID. OnTurnVisible restores the highlight, plays sounds for new or
 * cancelled items and computes the right scroll limit. Each frame, Update eases TicketParent
 * toward destX, turns mouse-wheel notches into highlight steps and routes mouse-button releases.
 * hiliIndex, lastHiLitedTicketKey, destX and moving are shared by the highlight, drag and movement
 * code, and a static Pendings set pauses TakeOut view updates while it holds any ID.
 */
using UnityEngine;
using System.Collections.Generic;


using POS.Business;
using POS.UI;
using RMS.Data;
using System;


public class GO_Bar : StaticGraphicalObject<GO_Bar>
{
    public UISprite BarTop;
    public SettingExe_BarInput settingExeBarInput;

    public GO_PrintGroups go_PrintGroups;
   
    public Adapter_Bar adapter;  
    public Layout_Bar layoutTG;

    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed instance.
    /// </summary>
    public static GO_Bar Singleton;

    public GameObject botBar;
    public GameObject topBar;

    public AudioSource newItemAS;
    public AudioSource cancelledItemAS;

    public GameObject NotifyNoOrder;

    /// <summary>
    /// Mouse-wheel state: scrValLast keeps the last non-zero wheel reading and scrValLastTime the
    /// time of the last highlight step it caused.
    /// </summary>
    float scrVal;
    float scrValLast;
    float scrValLastTime;
    float nextQuery;

    /// <summary>
    /// While true, Update eases TicketParent toward destX and clears this flag once it arrives.
    /// </summary>
    public bool moving;

    public GO_Action go_Action;
    public GO_PrintGroups go_PrintGr;
    public GameObject goPrompt;

    /// <summary>
    /// Because this is a set, adding the same ID twice counts once, and TakeOut updates resume only
    /// when every distinct ID has been removed.
    /// </summary>
    private static HashSet<string> Pendings = new HashSet<string> { };
    internal static void AddPending(string uiid)
    {
        Pendings.Add(uiid);
        // Only the first pending ID turns updates off, so later additions do not repeat the call.
        if (Pendings.Count == 1)
        {
            UIOperator.SetUpdatable(UIViews.TakeOut, false);
        }
        LG.db(String.Format("[][][] <{0}>.Add({1}) : {2}\n\n", UIOperator.IsUpdatable(UIViews.TakeOut), Pendings.Count, uiid));
        LG.db(String.Join("\n", Pendings) + "\n\n");
    }
    internal static void RemovePending(string uiid)
    {
        Pendings.Remove(uiid);
        // Removing an ID that was never added still re-enables updates whenever the set ends up
        // empty.
        if (Pendings.Count == 0)
        {
            UIOperator.SetUpdatable(UIViews.TakeOut, true);
        }
        LG.db(String.Format("[][][] ._REMOVE_<{0}>({1}) : {2}\n\n", UIOperator.IsUpdatable(UIViews.TakeOut), Pendings.Count, uiid));
        if (Pendings.Count > 0)
        {
            LG.db(String.Join("\n", Pendings) + "\n\n");
        }
    }

    public GO_Bar()
    {
        Singleton = this;
    }

    /// <summary>
    /// Links the adapter and layout to this object in both directions. destX starts at the layout
    /// margin so the board begins left-aligned, and content stays hidden until OnShow.
    /// </summary>
    protected override void OnInit()
    {
        Adapter = this.adapter;
        this.adapter.GO = this;
        base.Layout = this.layoutTG;
        this.layoutTG.GO = this;

        destX = layoutTG.margin;

        ContentGr.SetActive(false);
    }

    protected override void OnShow()
    {
        WhichPrintGroupToShow();

        ContentGr.SetActive(true);
        MGUI.UIState = GUIState.ViewBar;
        // Places the content half the screen width to the left, e.g. a width of 1920 gives x =
        // -960.
        ContentGr.transform.localPosition = new Vector3(MGUI.whl.width * -0.5f, 0);

        botBar.SetActive(false);
        topBar.SetActive(false);
    }
    /// <summary>
    /// An empty, non-numeric or negative stored value clears the selection. A valid ID is matched
    /// against the populated groups, and if none matches, the current selection is left unchanged.
    /// </summary>
    private void WhichPrintGroupToShow()
    {
        if (adapter == null || Staff.Current == null)
            return;

        long curPrintGroupID = -1;
        string value = PlayerPrefs.GetString(Staff.Current.ID.ToString());
        if (string.IsNullOrEmpty(value) || !long.TryParse(value, out curPrintGroupID) || curPrintGroupID < 0)
        {
            go_PrintGroups.curPrintGroup = null;
            Staff.ViewPrintingGroup(null);
            return;
        }

        PrintingGroup[] items;
        PrintingGroup.Populate(out items);

        for (int i = 0; i < items.Length; i++)
        {
            if ((long)items[i].ID == curPrintGroupID)
            {
                adapter.curPrintGroupID = (long)items[i].ID;
                go_PrintGroups.curPrintGroup = items[i];
                Staff.ViewPrintingGroup(items[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Resets the layout and adapter, then stores or deletes the staff member's preference before
    /// Show, because OnShow reads that preference back through WhichPrintGroupToShow.
    /// </summary>
    public static void SwitchPrintGroup(PrintingGroup gPrintingGroup)
    {
        if (Staff.Current == null)
            return;
        s.layoutTG.ReSet();
        s.adapter.ReSet();

        if (gPrintingGroup != null)
        {
            s.adapter.curPrintGroupID = (long)gPrintingGroup.ID;
            Staff.ViewPrintingGroup(gPrintingGroup);
            PlayerPrefs.SetString(Staff.Current.ID.ToString(), s.adapter.curPrintGroupID.ToString());
        }
        else
        {
            s.adapter.curPrintGroupID = -1;
            Staff.ViewPrintingGroup(null);
            PlayerPrefs.DeleteKey(Staff.Current.ID.ToString());
        }

        // Setting the state back to Initialized lets Show run the full show path again even though
        // the board is already shown.
        vState = ViewState.Initialized;
        Show();
    }

    protected override void OnHide()
    {
        // Resetting clears the adapter's item dictionary through OnReSet, and the surrounding bars
        // reappear while this board is hidden.
        ReSet();

        botBar.SetActive(true);
        topBar.SetActive(true);

        ContentGr.SetActive(false);
    }
    protected override void OnReSet()
    {
        adapter.Dic_Items.Clear();
    }
    protected override void OnTurnVisible()
    {
        // A stored key of "0" means no ticket has been highlighted yet, so the first ticket is
        // chosen. Any other key is searched for among the current tickets.
        if (lastHiLitedTicketKey == "0")
        {
            HighLightTicket(-2);
        }
        else
        {
            HighLightLastTicket();
        }

        // The sound plays only when the counter has grown, and recording the new value means each
        // increase plays it once.
        if (adapter.newestCreationTime > adapter.lastNewestCreationTime)
        {
            adapter.lastNewestCreationTime = adapter.newestCreationTime;
            newItemAS.Play();
        }

        if (adapter.cancelledItemCount > adapter.lastCancelledItemCount)
        {
            adapter.lastCancelledItemCount = adapter.cancelledItemCount;
            cancelledItemAS.Play();
        }

        NotifyNoOrder.SetActive((layoutTG.go_Tickets.Count == 0));

        // Computed after layout so limitRight matches the current last ticket.
        FindLimitRight();
    }
    /// <summary>
    /// Updates that arrive while the board is not shown are dropped. The board is rebuilt the next
    /// time it is shown.
    /// </summary>
    internal static void DataUpdated()
    {
        if (vState != ViewState.Shown)
        {
            return;
        }

        s.adapter.BindData();
        s.LayOuting();
    }

    void Update()
    {
        if (vState != ViewState.Shown)
            return;
        if (MGUI.UIState!= GUIState.ViewBar)
            return;


        // Until an input mode is chosen, each frame only polls for that choice and skips all other
        // handling.
        if (SettingExe_BarInput.mode == BarInputMode.NULL)
        {
            settingExeBarInput.CheckInput();
            return;
        }

        // Cleared before rebinding so the forced refresh happens once per deadline.
        if (ForceUpdateTime!=null && ForceUpdateTime != null && DateTime.Now >= ForceUpdateTime)
        {
            ForceUpdateTime = null;
            adapter.BindData();
            LayOuting();
        }
        if (moving)
        {
            // Eases while more than 1 unit away, then snaps exactly to destX and stops.
            if (MT.FloatDistance(layoutTG.TicketParent.transform.localPosition.x, destX) > 1)
            {
                MT.VecLerpSlower(layoutTG.TicketParent.transform, 1, destX);
            }
            else
            {
                MT.VecPos(layoutTG.TicketParent.transform, 1, destX);
                moving = false;
            }
        }

        if (SettingExe_BarInput.mode == BarInputMode.Mouse)
        {
            // A wheel notch is stored and acted on during the next idle frame, if at least 0.2 s
            // have passed since the last step. Up moves to the previous ticket and down to the
            // next. For example, with the last step at 4.9 s, an idle frame at 5.02 s drops the
            // stored notch.
            scrVal = Input.GetAxis("Mouse ScrollWheel");
            if (scrVal != 0)
            {
                scrValLast = scrVal;
            }
            else if (RealTime.time > scrValLastTime + 0.2f)
            {
                if (scrValLast > 0)
                {
                    scrValLastTime = RealTime.time;
                    HighLightTicket(-1);
                }
                else if (scrValLast < 0)
                {
                    scrValLastTime = RealTime.time;
                    HighLightTicket(1);
                }
                scrValLast = 0;
            }
            else
            {
                scrValLast = scrVal = 0;
            }
        }

        // Left and right releases go to the highlighted ticket, and a middle release toggles the
        // display style.
        if (Input.GetMouseButtonUp(0))
        {
            MouseUp(true);
        }
        else if (Input.GetMouseButtonUp(1))
        {
            MouseUp(false);
        }
        else if (Input.GetMouseButtonUp(2))
        {
            SwitchBarDisplayStyle();
        }
    }

    /// <summary>
    /// Acts only when the mode is not NULL, Touch or EachItem. It is also blocked while the prompt
    /// or either transition panel is open, or a panel's trans is missing.
    /// </summary>
    public void MouseUp(bool isLeftMouse)
    {
        if (SettingExe_BarInput.mode == BarInputMode.NULL)
        {
            settingExeBarInput.CheckInput();
            return;
        }

        if (SettingExe_BarInput.mode == BarInputMode.Touch)
            return;
        if (SettingExe_BarInput.mode == BarInputMode.EachItem)
            return;

        if (goPrompt.activeSelf)
            return;

        if (go_Action.trans == null || go_Action.trans.GrTransObj.activeSelf)
            return;
        if (go_PrintGr.trans == null || go_PrintGr.trans.GrTransObj.activeSelf)
            return;

        if (hiliIndex < 0 || hiliIndex >= layoutTG.go_Tickets.Count || layoutTG.go_Tickets[hiliIndex] == null)
            return;
        ((Layout_BarsTicket)layoutTG.go_Tickets[hiliIndex].Layout).TicketMouseUp(isLeftMouse);
    }

    /// <summary>
    /// hiliDir 1 and -1 step forward and back, clamped to the ticket range, -2 jumps to the first
    /// ticket, and any other value keeps the index. For example, with 3 tickets at index 2, a step
    /// of 1 stays at 2. In Touch mode it only recenters the board.
    /// </summary>
    public void HighLightTicket(int hiliDir)
    {
        if (SettingExe_BarInput.mode == BarInputMode.Touch)
        {
            HighLightMoving();
            return;
        }

        if (hiliIndex >= 0 && hiliIndex < layoutTG.go_Tickets.Count)
        {
            ((Layout_BarsTicket)layoutTG.go_Tickets[hiliIndex].Layout).HighLight(false);
        }

        switch (hiliDir)
        {
            case 1:
                if (hiliIndex < layoutTG.go_Tickets.Count - 1)
                {
                    hiliIndex += 1;
                }
                break;
            case -1:
                if (hiliIndex > 0)
                {
                    hiliIndex -= 1;
                }
                break;
            case -2:
                hiliIndex = 0;
                break;
        }

        if (hiliIndex >= 0 && hiliIndex < layoutTG.go_Tickets.Count)
        {
            ((Layout_BarsTicket)layoutTG.go_Tickets[hiliIndex].Layout).HighLight(true);
            lastHiLitedTicketKey = ((GO_BarsTicket)layoutTG.go_Tickets[hiliIndex]).adapter.key;
            HighLightMoving();
        }
    }

    /// <summary>
    /// Finds the ticket whose adapter key matches the last highlighted key, so the highlight
    /// follows the ticket when the list reorders. If no ticket matches, the highlight falls back to
    /// the first ticket.
    /// </summary>
    public void HighLightLastTicket()
    {
        if (hiliIndex >= 0 && hiliIndex < layoutTG.go_Tickets.Count)
        {
            ((Layout_BarsTicket)layoutTG.go_Tickets[hiliIndex].Layout).HighLight(false);
        }

        bool found = false;
        for (int i = 0; i < layoutTG.go_Tickets.Count; i++)
        {
            if (((GO_BarsTicket)layoutTG.go_Tickets[i]).adapter.key == lastHiLitedTicketKey)
            {
                //find
                hiliIndex = i;
                ((Layout_BarsTicket)layoutTG.go_Tickets[hiliIndex].Layout).HighLight(true);
                found = true;
                HighLightMoving();
                break;
            }
        }

        if (!found)
        {
            HighLightTicket(-2);
        }
    }

    /// <summary>
    /// Computes destX, treating each entry in a ticket's bgs as 300 units wide. With no tickets, or
    /// an index out of range, it targets the margin or the first ticket.
    /// </summary>
    void HighLightMoving()
    {
        if (layoutTG.go_Tickets.Count > 0)
        {
            if (hiliIndex >= 0 && hiliIndex < layoutTG.go_Tickets.Count)
            {
                //first put TicketParent at destX Pos
                MT.VecPos(layoutTG.TicketParent.transform, 1, destX);
                //[layoutTG.TicketParent.transform.localPosition.x] + [pos local x of BarTicket at cur High Light pos] < 0, then the cur High Light position is left out of the board, so move the TicketParent the distance from ticket's left side to board's left edge
                if ((layoutTG.TicketParent.transform.localPosition.x + layoutTG.go_Tickets[hiliIndex].transform.localPosition.x) < 0)
                {
                    destX = layoutTG.go_Tickets[hiliIndex].transform.localPosition.x * -1 + layoutTG.margin;
                    moving = true;
                }
                else if ((layoutTG.TicketParent.transform.localPosition.x + layoutTG.go_Tickets[hiliIndex].transform.localPosition.x) > MGUI.whl.width * 1 - 300 * ((Layout_Ticket)(layoutTG.go_Tickets[hiliIndex].Layout)).bgs.Count)
                {
                    //move the TicketParent the distance from ticket's right side to board's right edge
                    destX = -1 * (layoutTG.go_Tickets[hiliIndex].transform.localPosition.x - MGUI.whl.width * 1 + 300 * ((Layout_Ticket)(layoutTG.go_Tickets[hiliIndex].Layout)).bgs.Count + (MGUI.whl.width * 1 - Mathf.FloorToInt((MGUI.whl.width * 1) / 300.0f) * 300)) - layoutTG.margin;
                    moving = true;
                }
            }
            else
            {
                hiliIndex = 0;
                destX = layoutTG.go_Tickets[hiliIndex].transform.localPosition.x * -1 + layoutTG.margin;
                moving = true;
            }
        }
        else
        {
            hiliIndex = 0;
            destX = layoutTG.margin;

            moving = true;
        }
    }

    /// <summary>
    /// Passes mode code 1 for mouse and 2 for touch.
    /// </summary>
    public void ChooseMouse()
    {
        settingExeBarInput.ChangeInputMode(1);
    }
    public void ChooseTouch()
    {
        settingExeBarInput.ChangeInputMode(2);
    }
    /// <summary>
    /// The three Force methods store barInputChosen as 1/2/3 and BarInput as 0/1/2. Ticket
    /// colliders are enabled for Touch and EachItem and disabled for Mouse, where the highlight
    /// drives input instead.
    /// </summary>
    public void ForceUseTouch()
    {
        SettingExe_BarInput.mode = BarInputMode.Touch;
        PlayerPrefs.SetInt("barInputChosen", 1);
        PlayerPrefs.SetInt("BarInput", 0);
        for (int i = 0; i < layoutTG.go_Tickets.Count; i++)
        {
            for (int j = 0; j < ((Layout_Ticket)(layoutTG.go_Tickets[i].Layout)).bgs.Count; j++)
            {
                ((Layout_Ticket)layoutTG.go_Tickets[i].Layout).bgs[j].GetComponent<Collider>().enabled = true;
            }
        }
        if (hiliIndex >= 0 && hiliIndex < layoutTG.go_Tickets.Count && layoutTG.go_Tickets[hiliIndex] != null)
        {
            ((Layout_BarsTicket)layoutTG.go_Tickets[hiliIndex].Layout).HighLight(false);
        }
    }
    public void ForceUseMouse()
    {
        SettingExe_BarInput.mode = BarInputMode.Mouse;
        PlayerPrefs.SetInt("barInputChosen", 2);
        PlayerPrefs.SetInt("BarInput", 1);
        for (int i = 0; i < layoutTG.go_Tickets.Count; i++)
        {
            for (int j = 0; j < ((Layout_Ticket)(layoutTG.go_Tickets[i].Layout)).bgs.Count; j++)
            {
                ((Layout_Ticket)layoutTG.go_Tickets[i].Layout).bgs[j].GetComponent<Collider>().enabled = false;
            }
        }
    }

    public void ForceClickOnEachItem()
    {
        SettingExe_BarInput.mode = BarInputMode.EachItem;
        PlayerPrefs.SetInt("barInputChosen", 3);
        PlayerPrefs.SetInt("BarInput", 2);
        for (int i = 0; i < layoutTG.go_Tickets.Count; i++)
        {
            for (int j = 0; j < ((Layout_Ticket)(layoutTG.go_Tickets[i].Layout)).bgs.Count; j++)
            {
                ((Layout_Ticket)layoutTG.go_Tickets[i].Layout).bgs[j].GetComponent<Collider>().enabled = true;
            }
        }
        if (hiliIndex >= 0 && hiliIndex < layoutTG.go_Tickets.Count && layoutTG.go_Tickets[hiliIndex] != null)
        {
            ((Layout_BarsTicket)layoutTG.go_Tickets[hiliIndex].Layout).HighLight(false);
        }
    }

    /// <summary>
    /// May be out of range after tickets change, so every reader checks its bounds first.
    /// </summary>
    public int hiliIndex;

    public string lastHiLitedTicketKey;

    /// <summary>
    /// Most negative scroll position, e.g. last ticket at x 3000 with 2 bgs and width 1920 gives
    /// -3000 + 1920 - 600 - 100 = -1780.
    /// </summary>
    private void FindLimitRight()
    {
        if (layoutTG.go_Tickets.Count <= 0)
        {
            return;
        }

        Transform tempTrans = layoutTG.go_Tickets[layoutTG.go_Tickets.Count - 1].transform;
        Layout_Ticket tempLayout = (Layout_Ticket)layoutTG.go_Tickets[layoutTG.go_Tickets.Count - 1].Layout;

        limitRight = tempTrans.localPosition.x * -1 + MGUI.whl.width - 300 * tempLayout.bgs.Count - 100;
    }

    public float destX;
    public float limitRight;

    /// <summary>
    /// Toggled by middle click. The toggle rebinds and relays out, and setting moving eases the
    /// board back to destX.
    /// </summary>
    public bool filtered = true;
    public void SwitchBarDisplayStyle()
    {
        filtered = !filtered;
        adapter.BindData();
        LayOuting();
        moving = true;
    }

    /// <summary>
    /// Springs back to the margin if dragged past the left edge, or to limitRight if dragged beyond
    /// it.
    /// </summary>
    public void OnBeReleaseDrag()
    {
        IgnoreThisClick = false;
        if (layoutTG.TicketParent.transform.localPosition.x > 0)
        {
            destX = layoutTG.margin;
            moving = true;
        }
        else if (layoutTG.TicketParent.transform.localPosition.x < limitRight)
        {
            destX = limitRight;
            moving = true;
        }
    }
    /// <summary>
    /// Marks the current press as a drag. OnBeReleaseDrag clears the mark.
    /// </summary>
    public void OnBeDragged()
    {
        IgnoreThisClick = true;
    }
    public static bool IgnoreThisClick = false;

    /// <summary>
    /// When set and reached, Update performs one rebind and layout, then clears it.
    /// </summary>
    private static DateTime? ForceUpdateTime = null;
}
