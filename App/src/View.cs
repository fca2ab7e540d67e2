/*
 * Drives the paged grid of menu items. It picks which MenuItem array is shown: all items, one
 * group, search hits, or, while the menu is locked, a grouped layout with header cells. It then
 * binds that array onto the page entities and keeps the top label in step. The static fields
 * curRefsGroupName, curSearch and locked decide what OnOnBindData builds, and each entry point
 * sets them before calling ResetDisplay. Showing and hiding move the top and bottom bars between a
 * narrowed wide-screen layout and full width. LockMenu and DoUnLockMenu switch buttons, padding,
 * entity lock flags and colors together, and unlocking ends by resetting to the full list.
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

public class ViewMenu : MCPage<MenuItem, ViewMenu>
{
    public GO_TableOrder go_TableOrder;
    public GO_MenuGroups go_MenuGroups;
    /// <summary>
    /// Name of the shown group, where null or empty means no group. An empty name while locked
    /// makes OnOnBindData build the grouped layout, while DoSearchReset stores the localized All
    /// text here rather than clearing it.
    /// </summary>
    public static string curRefsGroupName = null;
    public UIWidget parentsAnchor;
    public UIWidget topBar;
    public UIWidget botBar;
    /// <summary>
    /// Whether the group-list button appears once a show transition ends. OnOnShow computes it and
    /// OnOnDoneTransition applies it.
    /// </summary>
    bool showButtCategories = false;
    public static string curSearch;
    public KBInput kbInput;
    public UILabel topLabel;
    public GameObject buttClearSearch;
    public bool inSearch = false;
    /// <summary>
    /// When set, the stored search runs again each time a transition ends.
    /// </summary>
    public bool needSearchAgain = false;
    /// <summary>
    /// Static lock flag read by OnOnPreInit, OnOnShow and OnOnBindData. LockMenu sets it and
    /// DoUnLockMenu clears it.
    /// </summary>
    public static bool locked = false;
    public GameObject buttOpenTableOrder;
    public GameObject buttOpenAction;
    public GameObject buttBack;
    /// <summary>
    /// Index 0 of barBGColors and iconColors is the unlocked palette and index 1 the locked one.
    /// barBGs needs two entries and icons needs three.
    /// </summary>
    public UISprite[] barBGs;
    public UI2DSprite[] icons;
    public Color[] barBGColors;
    public Color[] iconColors;
    public GameObject buttHelp;

    protected override void OnOnPreInit()
    {
        // Wide screens reserve padRight on the right edge, which LockMenu sets to 0 and
        // DoUnLockMenu to 400.
        if (MGUI.WideScreen)
        {
            wide = whl.width - padRight;
        }
        else
        {
            wide = whl.width;
        }
        // When the group list sits beside the menu, 260 units come off the width and the parents
        // anchor moves by the same 260 on both edges. A locked menu hides that list, so it keeps
        // the full width.
        if(!locked && MGUI.ShowMenuGroupsWithMenu && MGUI.WideScreen)
        {
            wide -= 260;
            parentsAnchor.leftAnchor.absolute = parentsAnchor.rightAnchor.absolute = 260;
        }
        else
        {
            parentsAnchor.leftAnchor.absolute = parentsAnchor.rightAnchor.absolute = 0;
        }
    }

    protected override void OnOnInit()
    {
    }

    protected override void OnOnShow()
    {
        // True everywhere except on a wide screen that already shows the groups beside the menu.
        showButtCategories = MGUI.WideScreen ? (MGUI.ShowMenuGroupsWithMenu ? false : true) : true;
        
        // Hidden during the transition and turned on by OnOnDoneTransition.
        buttOpenListGroup.SetActive(false);
        string allStr = Localization.Get("grMe-bt-All");
        topLabel.text = allStr;
        // The menu opens on the All tab, or on its grouped list when it is locked.
        curRefsGroupName = locked ? string.Empty : allStr;//Всегда при включении меню показывается первой вкладка All
        // The full list loads only if nothing is cached, so a list left by an earlier show is
        // kept.
        if (MCPage<MenuItem, ViewMenu>.CurrentRefsGroup == null) MenuItem.Populate(out MCPage<MenuItem, ViewMenu>.CurrentRefsGroup);
        // Unlocked wide screens pull the right edges of the bars in, by 410 for the bottom bar and
        // 330 for the top. Otherwise the bars reach full width. The clear-search and back buttons
        // are re-anchored in both cases after the bars change.
        if (MGUI.WideScreen && !locked)
        {
            botBar.rightAnchor.absolute = -410;
            topBar.rightAnchor.absolute = -330;
            botBar.UpdateAnchors();
            topBar.UpdateAnchors();
            buttClearSearch.GetComponent<UIWidget>().UpdateAnchors();
            buttBack.GetComponent<UIWidget>().UpdateAnchors();
        }
        else
        {
            botBar.rightAnchor.absolute = topBar.rightAnchor.absolute = 0;
            botBar.UpdateAnchors();
            topBar.UpdateAnchors();
            buttClearSearch.GetComponent<UIWidget>().UpdateAnchors();
            buttBack.GetComponent<UIWidget>().UpdateAnchors();
        }
    }
    protected override void OnOnHide()
    {
        // Undoes the wide-screen bar offsets from OnOnShow, so the bars are full width while
        // hidden.
        if (MGUI.WideScreen)
        {
            botBar.rightAnchor.absolute = topBar.rightAnchor.absolute = 0;
            botBar.UpdateAnchors();
            topBar.UpdateAnchors();
        }
    }

    protected override void OnOnDoneTransition()
    {
        buttOpenListGroup.SetActive(showButtCategories);
        // A search cut off by the transition is released before the optional re-run.
        inSearch = false;
        if (needSearchAgain) SearchInput(curSearch);
        // Only a finished hide resets state: the full list reloads and group and search are
        // cleared, so the next show starts on All.
        if (vState != ViewState.Hidden) return;
        MenuItem.Populate(out MCPage<MenuItem, ViewMenu>.CurrentRefsGroup);
        curRefsGroupName = string.Empty;
        curSearch = string.Empty;
        ResetDisplay();
    }

    /// <summary>
    /// Rebinds the pages, then forces every bound entity to reload its image.
    /// </summary>
    public static void DoBindData()
    {
        s.OnOnBindData();
        s.UpdateMenuIMG(true);
    }
    protected override void OnOnBindData()
    {
        if (vState != ViewState.Shown) return;
        // Locked, with no group and no running search: the list is rebuilt as a grid of groups.
        // Each group starts with an MMenuItem header cell holding its name. Its items follow, then
        // blank MenuItem cells, so the next header starts a new row.
        if (!inSearch && locked && string.IsNullOrEmpty(curRefsGroupName))
        {
            List<MenuItem> lstMenuItems = new List<MenuItem>();
            MenuGroup[] MenuGroups = new MenuGroup[0];
            MenuGroup.Populate(out MenuGroups);
            int cn = col;
            for (int i = 0; i < MenuGroups.Length; i++)
            {
                MenuItem emptyItemWithText = new MMenuItem() { GroupName = MenuGroups[i].Name, };
                lstMenuItems.Add(emptyItemWithText);
                // mod counts the cells used in the current row. It starts at 1 for the header and
                // wraps to 1 after reaching col. Example with col 4 and 5 items: the header and 3
                // items fill row one (mod 4). The fourth item wraps mod to 1 and the fifth makes
                // it 2. Two blanks follow, so the group takes 8 cells.
                int mod = 1;
                for (int j = 0; j < MenuGroups[i].Items.Length; j++)
                {
                    lstMenuItems.Add(MenuGroups[i].Items[j]);
                    if (mod == cn)
                    {
                        mod = 1;
                    }
                    else
                    {
                        mod++;
                    }
                }
                // One blank instance is reused for every padding cell. A group whose cells already
                // fill whole rows gets none.
                MenuItem emptySpace = new MenuItem();
                for (int j = mod; j < cn; j++)
                {
                    lstMenuItems.Add(emptySpace);
                }
            }
            CurrentRefsGroup = lstMenuItems.ToArray();
        }
        // A null or empty list leaves the pages and the page count untouched.
        if (CurrentRefsGroup == null || CurrentRefsGroup.Length == 0) return;
        // Entities for the current page, then the next page, are filled from firstVisibleDBRef
        // onward. Slots past the end of the list are bound to null.
        int curDBRef = firstVisibleDBRef;
        for (int i = firstObjCurPage; i < firstObjCurPage + ItemsInAPage; i++)
        {
            if (curDBRef < CurrentRefsGroup.Length)
            {
                Entities[i].BindDBRef(CurrentRefsGroup[curDBRef]);
                Entities[i].LoadIMG(true);
            }
            else
            {
                Entities[i].BindDBRef(null);
            }
            curDBRef++;
        }
        for (int i = firstObjNextPage; i < firstObjNextPage + ItemsInAPage; i++)
        {
            if (curDBRef < CurrentRefsGroup.Length)
            {
                Entities[i].BindDBRef(CurrentRefsGroup[curDBRef]);
                Entities[i].LoadIMG(true);
            }
            else
            {
                Entities[i].BindDBRef(null);
            }
            curDBRef++;
        }
        // A fractional quotient rounds up and a whole one is kept, so this is a ceiling. Example:
        // 10 items at 8 per page is 1.25 and gives 2 pages, while 16 items gives 2. The invariant
        // culture keeps the decimal separator a dot.
        if ((((float)CurrentRefsGroup.Length / (float)ItemsInAPage).ToString(System.Globalization.CultureInfo.InvariantCulture)).Contains(".")) pagesCount = Mathf.CeilToInt((float)CurrentRefsGroup.Length / (float)ItemsInAPage);
        else pagesCount = Mathf.FloorToInt((float)CurrentRefsGroup.Length / (float)ItemsInAPage);
        pageIndicator.Count = pagesCount;
        ReArrange();
    }

    /// <summary>
    /// OnOnReArrange only calls ShowData, and OnOnShowData here only refreshes the top label.
    /// </summary>
    protected override void OnOnReArrange()
    {
        ShowData();
    }

    protected override void OnOnShowData()
    {
        ChangeTopLabel();
    }

    protected override void OnRePositionEntInPages()
    {
    }
    
    public void ShowNonGroupedData()
    {
        // Returns at once when no group is shown, so a search made without a group stays in place.
        // Otherwise the full list loads and search and group are cleared.
        if (string.IsNullOrEmpty(curRefsGroupName)) return;
        curSearch = string.Empty;
        MenuItem.Populate(out MCPage<MenuItem, ViewMenu>.CurrentRefsGroup);
        curRefsGroupName = string.Empty;
        ChangeTopLabel();
        MCPage<MenuItem, ViewMenu>.ResetDisplay();
    }

    public void ShowGroupedData(MenuGroup group)
    {
        // The group's own array is shown as it is, and any search text is dropped.
        CurrentRefsGroup = group.Items;
        curRefsGroupName = group.Name;
        curSearch = string.Empty;
        MCPage<MenuItem, ViewMenu>.ResetDisplay();
    }

	void Update ()
    {
	}

    public void UpdateMenuIMG(bool force)
    {
        // Each bound entity is flagged as not loaded since the last reset, then asked to load its
        // image. Unbound entities are skipped.
        for (int i = 0; i < Entities.Count; i++)
        {
            if (Entities[i].dbRef != null)
            {
                Entities[i].hasNotLoadIMGAfterReset = true;
                Entities[i].LoadIMG(force);
            }
        }
    }

    public void ChangeTopLabel()
    {
        // Priority goes to the search text first. Next comes the localized All text when no group
        // is set, then the group name.
        if (!string.IsNullOrEmpty(curSearch))
        {
            topLabel.text = curSearch;
            return;
        }
        if (string.IsNullOrEmpty(curRefsGroupName))
        {
            topLabel.text = Localization.Get("grMe-bt-All");
            return;
        }
        topLabel.text = curRefsGroupName;
    }

    public void SearchInput(string val)
    {
        // Re-entry and calls while not fully shown are ignored. inSearch blocks nested calls until
        // the end.
        if (inSearch || vState != ViewState.Shown) return;
        inSearch = true;
        // Searching drops the selected menu group.
        go_MenuGroups.curMenuGroup = null;
        curSearch = val;
        MenuItem[] searchedItemList = MenuItem.Search(curSearch, true);
        // Only a non-empty result replaces the list. With no hits the earlier list stays, the
        // label still shows the text and the keyboard input is told the search is empty.
        if (searchedItemList.Length > 0)
        {
            CurrentRefsGroup = searchedItemList;
            ResetDisplay();
        }
        topLabel.text = val;
        kbInput.SearchIsEmpty(searchedItemList.Length == 0);
        inSearch = false;
    }

    public void SearchReset(MenuGroup groupToResetTo)
    {
        ViewMenu.DoSearchReset(groupToResetTo);
    }

    public static void DoSearchReset(MenuGroup groupToResetTo)
    {
        // Works only while shown. With a group, the list is set to null, so OnOnBindData binds
        // nothing until a list is set, and the label and group name take the group's name. Without
        // a group, the full list loads under the localized All text. The keyboard closes
        // afterwards.
        if (vState == ViewState.Shown)
        {
            s.buttClearSearch.SetActive(false);
            curSearch = string.Empty;
            string allStr;
            if (groupToResetTo != null)
            {
                CurrentRefsGroup = null;
                s.topLabel.text = allStr = groupToResetTo.Name;
                curRefsGroupName = allStr;
            }
            else
            {
                MenuItem.Populate(out MCPage<MenuItem, ViewMenu>.CurrentRefsGroup);
                s.topLabel.text = allStr = Localization.Get("grMe-bt-All");
                curRefsGroupName = allStr;
            }
            ResetDisplay();
            MGUI.UICloseKeyBoard();
        }
    }
    #region Locking menu
    public static void LockMenu()
    {
        // The keyboard closes even when the lock is refused. Only the menu and order UI states can
        // lock, and only with this view shown. If search is open, it is closed instead, and the
        // call must be repeated to lock.
        MGUI.UICloseKeyBoard();
        if (MGUI.UIState != GUIState.ViewM && MGUI.UIState != GUIState.ViewOrder) return;
        if (vState != ViewState.Shown) return;
        if (MGUI.SearchVisible)
        {
            MGUI.UICloseSearch();
            return;
        }
        // The group panel is hidden only if it is shown. DoUnLockMenu restores it only under the
        // same wide-screen setting.
        if (GO_MenuGroups.vState == ViewState.Shown)
        {
            GO_MenuGroups.ContentGr.SetActive(false);
            GO_MenuGroups.s.trans.GrTransObj.SetActive(false);
        }
        s.buttOpenAction.SetActive(false);
        s.buttBack.SetActive(false);
        s.buttHelp.SetActive(false);
        // With padRight 0 and locked set, the next layout uses full width. Clearing search and
        // group makes OnOnBindData build the grouped header layout.
        s.padRight = 0;
        locked = true;
        ViewMenu.curSearch = string.Empty;
        ViewMenu.curRefsGroupName = string.Empty;
        s.ChangeTopLabel();
        ResetDisplay();
        // Each entity's EntityMenu gets the lock flag and applies it, so every entity needs that
        // component.
        for (int i = 0; i < Entities.Count; i++)
        {
            EntityMenu entMenu = Entities[i].GetComponent<EntityMenu>();
            entMenu.locked = locked;
            entMenu.LockItem(locked);
        }
        s.ResolutionChanged();
        Color col;
        // Both bar backgrounds and all three icons switch to palette index 1.
        UISprite barBG = s.barBGs[0];
        col = s.barBGColors[1];
        s.barBGs[1].color = col;
        barBG.color = col;
        UI2DSprite icon = s.icons[0];
        col = s.iconColors[1];
        s.icons[2].color = col;
        col = col;
        s.icons[1].color = col;
        icon.color = col;
        // The table order view is hidden while locked.
        GO_TableOrder.s.trans.GrTransObj.SetActive(false);
        GO_TableOrder.ContentGr.SetActive(false);
    }

    public static void UnLockMenu()
    {
        s.DoUnLockMenu();
    }

    public void DoUnLockMenu()
    {
        MGUI.UICloseKeyBoard();
        if (MGUI.UIState != GUIState.ViewM && MGUI.UIState != GUIState.ViewOrder) return;
        if (vState != ViewState.Shown) return;
        if (MGUI.SearchVisible)
        {
            MGUI.UICloseSearch();
            return;
        }
        // Same guards as LockMenu. The group panel comes back only when it is shown beside the
        // menu on a wide screen.
        if (MGUI.ShowMenuGroupsWithMenu && MGUI.WideScreen && GO_MenuGroups.vState == ViewState.Shown)
        {
            GO_MenuGroups.ContentGr.SetActive(true);
            GO_MenuGroups.s.trans.GrTransObj.SetActive(true);
        }
        buttOpenAction.SetActive(true);
        buttBack.SetActive(true);
        buttHelp.SetActive(true);
        padRight = 400;
        locked = false;
        for (int i = 0; i < Entities.Count; i++)
        {
            EntityMenu entMenu = Entities[i].GetComponent<EntityMenu>();
            entMenu.locked = locked;
            entMenu.LockItem(locked);
        }
        ResolutionChanged();
        Color col;
        UISprite barBG = barBGs[0];
        col = barBGColors[0];
        barBGs[1].color = col;
        barBG.color = col;
        UI2DSprite icon = icons[0];
        col = iconColors[0];
        icons[2].color = col;
        col = col;
        icons[1].color = col;
        icon.color = col;
        // The table order content returns unless that view is in its mini state.
        go_TableOrder.trans.GrTransObj.SetActive(true);
        if (GO_TableOrder.stt != Stt.Mini) GO_TableOrder.ContentGr.SetActive(true);
        // Unlocking ends on the full list under the All label.
        DoSearchReset(null);
    }
    #endregion
}
/// <summary>
/// List cell that carries a group name. The locked layout uses it as each group's header.
/// </summary>
public class MMenuItem : MenuItem
{
    public string GroupName = string.Empty;
}
