/*
 * Drives the paged table grid that staff use to pick a table or order. Unless a search is active,
 * each bind rebuilds the list from all tables and orders. The list is filtered by the staff
 * member's permissions and by curRefsGroupID, and ordered so unaccepted waiting orders come first.
 * While the table view is the UI state, Update polls the data change times every 0.3 seconds and
 * rebinds when any source has changed. Group choice, search and reset set the list, group name and
 * ID, then reset the display, and OpenTable hands the chosen table to the table order view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RMS.Common;
using RMS.Data;
using POS.Business;
using POS.Common;
using UnityEngine;
using POS.UI;

public class ViewTable : MCPage<Table, ViewTable>
{
    #region BindDatas - update all data

    public GO_TableGroups GoTableGroups;
    public ViewMenu viewMenu;

    /// <summary>
    /// Count of unaccepted waiting orders at the previous rebuild. An alert fires when it grows.
    /// </summary>
    int lastOrderWaitCount = 0;

    public string curRefsGroupName = null;
    /// <summary>
    /// Group filter ID, where -1 means all groups. Tables and orders without a group count as group
    /// 0.
    /// </summary>
    long curRefsGroupID = -1;

    public GO_TableOrder go_TableOrder;
    public GO_MenuGroups go_MenuGroups;

    /// <summary>
    /// Widget of the table last opened by OpenTable.
    /// </summary>
    public static UIWidget TransTableOrderOrg = null;


    public static string curSearch;
    public KBInput kbInput;
    public UILabel topLabel;
    public GameObject buttClearSearch;
    
	public bool inSearch = false;

    /// <summary>
    /// Set once a bind gets past its guards.
    /// </summary>
    public static bool CanCheckOrderState = false;

    /// <summary>
    /// Last seen change times of each data source. They start at BeginOfTime, so the first poll
    /// rebinds as soon as any source reports a later time.
    /// </summary>
    DateTime OrderLastDataModifiedUtc = GlobalSettings.BeginOfTime;
    DateTime TableLastDataModifiedUtc = GlobalSettings.BeginOfTime;
    DateTime TableLastLockModifiedUtc = GlobalSettings.BeginOfTime;
    DateTime OrderedItemLastDataModifiedUtc = GlobalSettings.BeginOfTime;
    /// <summary>
    /// RealTime.time after which the next poll may run. At 0, the first frame shown polls.
    /// </summary>
    float nextQuery;
    
    protected override void OnOnInit()
    {
        curRefsGroupID = -1;
    }

    protected override void OnOnShow()
    {
        buttOpenListGroup.SetActive(true);
        // Tables load only when no list is cached.
        if (MCPage<Table, ViewTable>.CurrentRefsGroup == null) 
        {
            Table[] tbl = new Table[0];
            Table.Populate(out tbl);
            MCPage<Table, ViewTable>.CurrentRefsGroup = tbl; 
        }
        // A search kept from before reopens the search keyboard and restores its label and clear
        // button.
        if (!string.IsNullOrEmpty(curSearch))
        {
            kbSearch.open = true;
            topLabel.text = curSearch;
            buttClearSearch.SetActive(true);
        }
        GO_TableOrder.TimeToBackToTableView = 0;
    }

    protected override void OnOnHide()
    {
        loadingIndicator.SetActive(true);
        kbSearch.open = false;
    }

    protected override void OnOnDoneTransition()
    {
        // After a hide, the menu is shown when MGUI asks for the menu and table order to open
        // next.
        if (vState == ViewState.Hidden && MGUI.OpenMenuAndTableOrderAfter)
        {
            Debug.LogError("OpenMenuAndTableOrderAfter");
            ViewMenu.Show();
        }
    }
    
    protected override void OnOnBindData()
    {
        // Needs the view shown and a current staff member.
        if (vState != ViewState.Shown) return;
        Staff strf = Staff.Current;
        if (strf == null) return;
        // While a search runs or its results are shown, the list is kept as it is. Only the pages
        // are rebound.
        if (inSearch || !string.IsNullOrEmpty(curSearch))
        {
            //nothing to do
        }
        else if(!inSearch)
        {
            // Online tables go to tablesPrinted for staff with table or order view rights. Other
            // tables go to tablesLocked for staff who take orders, assign delivery or view tables,
            // and table ID 0 always passes the group filter. A table can be added by both the
            // table pass and the order pass.
            Order[] orders = new Order[0];
            Order.Populate(out orders);
            List<Table> ordersOnline = new List<Table>();
            List<Table> ordersOnlineMoreThanFourtyMininTime = new List<Table>();
            List<Table> tablesLocked = new List<Table>();
            List<Table> tablesPrinted = new List<Table>();
            List<Table> ordersGrab = new List<Table>();
            Table[] tables = new Table[0];
            Table.Populate(out tables);
            for (int j = 0; j < tables.Length; j++)
            {
                long curGroupID = (long)(tables[j].Group != null ? tables[j].Group.ID : 0);
                if (strf.IsAny(StaffPermissions.ViewTable | StaffPermissions.ViewOrder))
                {
                    if (tables[j].IsOnline)
                    {
                        if (curRefsGroupID < 0 || curRefsGroupID == curGroupID)//GROUP CHECK
                        {
                            tablesPrinted.Add(tables[j]);
                        }
                    }
                }
                if (strf.IsAny(StaffPermissions.TakeOrder | StaffPermissions.AssignDelivery | StaffPermissions.ViewTable))
                {
                    if (!tables[j].IsOnline)
                    {
                        if (curRefsGroupID < 0 || curRefsGroupID == curGroupID || tables[j].ID == 0)//GROUP CHECK
                        {
                            tablesLocked.Add(tables[j]);
                        }
                    }
                }
            }
            // Orders outside the group filter are skipped. With AcceptNewOrder, waiting orders are
            // split by IsAccepted. With view rights, delivering orders are added too. Each order
            // adds its table, not itself.
            for (int i = 0; i < orders.Length; i++)
            {
                long curGroupID = 0;
                if (orders[i] != null && orders[i].Table != null && orders[i].Table.Group != null)
                {
                    curGroupID = (long)orders[i].Table.Group.ID;
                }
                if (curRefsGroupID >= 0 && curRefsGroupID != curGroupID) continue;//GROUP CHECK
                if (strf.IsAny(StaffPermissions.AcceptNewOrder) && orders[i].IsWaiting)
                {
                    if (orders[i].IsAccepted) ordersOnlineMoreThanFourtyMininTime.Add(orders[i].Table);
                    else ordersOnline.Add(orders[i].Table);
                }
                if (strf.IsAny(StaffPermissions.ViewTable | StaffPermissions.ViewOrder) && orders[i].IsDelivering) ordersGrab.Add(orders[i].Table);
            }
            // Final order: unaccepted waiting, accepted waiting, offline tables, online tables,
            // then delivering.
            List<Table> lstTemp = new List<Table>();
            lstTemp.AddRange(ordersOnline);
            lstTemp.AddRange(ordersOnlineMoreThanFourtyMininTime);
            lstTemp.AddRange(tablesLocked);
            lstTemp.AddRange(tablesPrinted);
            lstTemp.AddRange(ordersGrab);
            // Alerts only when the unaccepted count grew, for example from 1 to 2. An equal or
            // smaller count just stores the new value.
            if (ordersOnline.Count > lastOrderWaitCount && Staff.Current.IsAny(StaffPermissions.AcceptNewOrder))
            {
                POS.UI.UIOperator.Alert(Language.Get("alert-online-order", string.Empty));
            }
            lastOrderWaitCount = ordersOnline.Count;
            MCPage<Table, ViewTable>.CurrentRefsGroup = lstTemp.ToArray();
        }
        CanCheckOrderState = true;
        // Three pages are bound (previous, current and next), starting one page before
        // firstVisibleDBRef. Example with 8 per page and firstVisibleDBRef 0: previous slots get
        // -8 to -1 and bind null, current slots get 0 to 7 and next slots 8 to 15. Any index past
        // the list also binds null.
        int curDBRef = firstVisibleDBRef - ItemsInAPage;

        for (int i = firstObjPrevPage; i < firstObjPrevPage + ItemsInAPage; i++)
        {
            if (curDBRef >= 0 && curDBRef < CurrentRefsGroup.Length)
            {
                Entities[i].BindDBRef(CurrentRefsGroup[curDBRef]);
                Entities[i].LoadIMG(false);
            }
            else
            {
                Entities[i].BindDBRef(null);
            }
            curDBRef++;
        }
        for (int i = firstObjCurPage; i < firstObjCurPage + ItemsInAPage; i++)
        {
            if (curDBRef >= 0 && curDBRef < CurrentRefsGroup.Length)
            {
                Entities[i].BindDBRef(CurrentRefsGroup[curDBRef]);
                Entities[i].LoadIMG(false);
            }
            else
            {
                Entities[i].BindDBRef(null);
            }
            curDBRef++;
        }
        for (int i = firstObjNextPage; i < firstObjNextPage + ItemsInAPage; i++)
        {
            if (curDBRef >= 0 && curDBRef < CurrentRefsGroup.Length)
            {
                Entities[i].BindDBRef(CurrentRefsGroup[curDBRef]);
                Entities[i].LoadIMG(false);
            }
            else
            {
                Entities[i].BindDBRef(null);
            }
            curDBRef++;
        }
        // Ceiling of items per page found by a text check. Both the dot and the comma are tested
        // because ToString uses the current culture. Example: 20 tables at 8 per page is 2.5,
        // giving 3 pages, while 16 gives 2.
        float divi = (float)CurrentRefsGroup.Length / (float)ItemsInAPage;
        string sl = divi.ToString();
        if (sl.Contains(".") || sl.Contains(","))
        {
            pagesCount = Mathf.CeilToInt((float)CurrentRefsGroup.Length / (float)ItemsInAPage);
        }
        else
        {
            pagesCount = Mathf.FloorToInt((float)CurrentRefsGroup.Length / (float)ItemsInAPage);
        }
        
        pageIndicator.Count = pagesCount;
        ReArrange();
    }

    protected override void OnOnReArrange()
    {
        ShowData();
    }

    protected override void OnOnShowData()
    {
        // The first display after startup moves the UI state to the table view, which lets Update
        // start polling.
        if (MGUI.UIStateEarlier == GUIState.Inited || MGUI.UIState == GUIState.Inited)
        {
            MGUI.UIState = GUIState.ViewT;
        }
        ChangeTopLabel();
        // If the list shrank so that the zero-based curPage lies past the last page, the display
        // resets. Example: page index 3 with 3 pages.
        if (MCPage<Table, ViewTable>.curPage + 1 > MCPage<Table, ViewTable>.pagesCount && MCPage<Table, ViewTable>.pagesCount > 0)
        {
            ResetDisplay();
        }
    }
    #endregion

    #region Fixes
    protected override void OnRePositionEntInPages()
	{
    }

    public void ShowNonGroupedData()
    {
        // Returns when no group is set, so a search without a group stays in place.
        if (string.IsNullOrEmpty(curRefsGroupName)) return;
        curSearch = string.Empty;
        Table[] tbl;
        Table.Populate(out tbl);
        MCPage<Table, ViewTable>.CurrentRefsGroup = tbl;
        curRefsGroupName = string.Empty;
        curRefsGroupID = -1;
        ChangeTopLabel();
        MCPage<Table, ViewTable>.ResetDisplay();
    }

    public void ShowGroupedData(TableGroup group)
    {
        // The group's tables show at once. curRefsGroupID keeps the filter for later rebuilds.
        MCPage<Table, ViewTable>.CurrentRefsGroup = group.Tables;
        curRefsGroupName = group.Name;
        curRefsGroupID = (long)group.ID;
        curSearch = string.Empty;
        MCPage<Table, ViewTable>.ResetDisplay();
    }

	public void ChangeTopLabel(){
        if (!string.IsNullOrEmpty(curSearch))
        {
            topLabel.text = curSearch;
            return;
        }
        if (string.IsNullOrEmpty(curRefsGroupName))
        {
            topLabel.text = Localization.Get("grTabl-bt-All");
            return;
        }
        topLabel.text = curRefsGroupName;
	}
    #endregion

    #region Open table operation
    public void OpenTable(EntityTable entTable)
    {
        // The current table and order come from the tapped entity. Its widget and the entity go to
        // the table order transition, then that view is shown and the search keyboard hidden.
        Table.Current = entTable.dbRef;
        MGUI.CurOrder = entTable.dbRef.Order;
        TransTableOrderOrg = entTable.wg;

        GO_TableOrder.s.trans.entTable = entTable;
        GO_TableOrder.Show();
        kbSearch.Hide();
    }
    #endregion

    #region Search operation
    public void SearchInput(string val)
    {
        Debug.LogWarning("SearchInput_" + val + "_" + inSearch + "_" + vState);
        // Re-entry and calls while not fully shown are ignored.
        if (inSearch || vState != ViewState.Shown) return;
        inSearch = true;
        GoTableGroups.curTableGroup = null;
        curSearch = val;
        Table[] searchedTableList = Table.Search(curSearch, true);
        // Only non-empty results replace the list. The label shows the text anyway, and the
        // keyboard input learns whether the search was empty.
        if(searchedTableList.Length > 0)
        {
            CurrentRefsGroup = searchedTableList;
            ResetDisplay();
        }
        topLabel.text = val;
        kbInput.SearchIsEmpty(searchedTableList.Length == 0);
		inSearch = false;
    }
    
    public void SearchReset(TableGroup groupToResetTo)
    {
        // Works only while shown. With a group, the list is set to null and the group's name and
        // ID are stored. Since the search is cleared, the next bind rebuilds the list filtered by
        // that ID. Without a group, all tables load under the localized All text and the filter is
        // lifted.
        if (vState == ViewState.Shown)
        {
            inSearch = false;
            buttClearSearch.SetActive(false);
            curSearch = string.Empty;
            string allStr;
            if(groupToResetTo != null)
            {
                CurrentRefsGroup = null;
                topLabel.text = allStr = groupToResetTo.Name;
                curRefsGroupName = allStr;
                curRefsGroupID = (long)groupToResetTo.ID;
            }
            else
            {
                Table.Populate(out MCPage<Table, ViewTable>.CurrentRefsGroup);
                topLabel.text = allStr = Localization.Get("grTabl-bt-All");
                curRefsGroupName = allStr;
                curRefsGroupID = -1;
            }
            ResetDisplay();
            MGUI.UICloseKeyBoard();
        }
    }
    #endregion

    void Update()
    {
        // Polls only while shown and while the table view is the UI state.
        if (vState != ViewState.Shown) return;
        if (MGUI.UIState != GUIState.ViewT)
        {
            return;
        }
        if (RealTime.time > nextQuery)
        {
            QueryChangedData();
        }
    }

    void QueryChangedData()
    {
        // Each cached time moves to its source's value on its own, and any change sets one flag,
        // so several changes cause one rebind.
        bool repopulate = false;
        if (OrderLastDataModifiedUtc < Order.LastDataModifiedUtc)
        {
            repopulate = true;
            OrderLastDataModifiedUtc = Order.LastDataModifiedUtc;
        }
        if (TableLastDataModifiedUtc < Table.LastDataModifiedUtc)
        {
            repopulate = true;
            TableLastDataModifiedUtc = Table.LastDataModifiedUtc;
        }
        if (TableLastLockModifiedUtc < Table.LastLockModifiedUtc)
        {
            repopulate = true;
            TableLastLockModifiedUtc = Table.LastLockModifiedUtc;
        }
        if (OrderedItemLastDataModifiedUtc < OrderedItem.LastDataModifiedUtc)
        {
            repopulate = true;
            OrderedItemLastDataModifiedUtc = OrderedItem.LastDataModifiedUtc;
        }
        if (repopulate)
        {
            OnOnBindData();
        }
        // The next poll is set for 0.3 seconds later, whether or not anything changed.
        nextQuery = RealTime.time + 0.3f;
    }
}
