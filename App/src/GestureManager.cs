/*
 * Turns swipe gestures into UI actions, but only in the table, menu, order and bar views.
 * Horizontal swipes react at once and page both the table pager and the menu pager. Vertical
 * swipes are deferred by one frame's deltaTime through Invoke, so a DoIgnoreThisSwipe call before
 * the reaction runs cancels it. Up and down switch the bar display style in the bar view.
 * Elsewhere, up locks the menu and down unlocks it or opens the search keyboard.
 */
using UnityEngine;
using RMS.Data;
using POS;
using POS.Business;
using TablePage = MCPage<POS.Business.Table, ViewTable>;
using MenuPage = MCPage<POS.Business.MenuItem, ViewMenu>;


public class GestureManager : MonoBehaviour
{
    public GO_TableOrder go_TableOrder;


    public ViewTable viewTable;

    public ViewMenu viewMenu;

    public GO_Bar goBar;

    public KBSearch kbSearch;

	public UIWidget whl;

    public static bool IgnoreThisSwipe = false;


    /// <summary>
    /// 1 is left, -1 right, 2 up, -2 down, and 0 a short vertical move that does nothing.
    /// </summary>
    int action = 0;
    SwipeGesture gesture;
    
    


    void OnSwipe(SwipeGesture gGesture)
    {
        if (MGUI.UIState != GUIState.ViewT &&
            MGUI.UIState != GUIState.ViewM &&
            MGUI.UIState != GUIState.ViewOrder &&
            MGUI.UIState != GUIState.ViewBar)
            return;
            

        gesture = gGesture;

        // Example: Move (-50, 20) is mostly horizontal with negative x, so it gives action 1.
        if (Mathf.Abs(gesture.Move.x) > Mathf.Abs(gesture.Move.y))//horizontal moving > vertical moving
        {
            if (gesture.Move.x < 0)
            {
                action = 1;

                SwipeReact();
            }
            else
            {
                action = -1;
                
                SwipeReact();
            }
        }
        else
        {
            // The threshold is 15% of whl height; for example, height 800 needs more than 120.
            if (gesture.Move.y > whl.height * 0.15f)
            {
                action = 2;

                // Only one reaction is pending at a time. A later swipe before it runs overwrites
                // action and gesture.
                if (!IsInvoking("SwipeReact"))
                {
                    Invoke("SwipeReact", Time.deltaTime);
                }
            }
            else if (gesture.Move.y <  whl.height * -0.15f)
            {
                action = -2;

                if (!IsInvoking("SwipeReact"))
                {
                    Invoke("SwipeReact", Time.deltaTime);
                }
            }
            else
            {
                action = 0;

                if (!IsInvoking("SwipeReact"))
                {
                    Invoke("SwipeReact", Time.deltaTime);
                }
            }
        }
    }
    
    public void DoIgnoreThisSwipe()
    {
        IgnoreThisSwipe = true;
    }

    void SwipeReact()
    {
        // The flag cancels one reaction and then resets.
        if (IgnoreThisSwipe)
        {
            IgnoreThisSwipe = false;

            return;
        }
            


        if (action == 1)//swipe left 
        {
            if (!viewTable.moving)
                TablePage.DoMoveNextPage();

            if (!viewMenu.moving)
                MenuPage.DoMoveNextPage();
        }
        
        else if (action == -1)//swipe right
        {
            if (!viewTable.moving)
                TablePage.DoMovePrevPage();
            
            if (!viewMenu.moving)
                MenuPage.DoMovePrevPage();
        }
        
        else if (action == 2)//swipe up
        {
            if (MGUI.UIState == GUIState.ViewBar)//------------bar
            {
                goBar.SwitchBarDisplayStyle();
                
                return;
            }


            // Locking needs an unlocked menu and either the menu view or the order view, mini on
            // narrow screens or docked on wide ones.
            if ( ViewMenu.locked == false)
            {

                if (MGUI.UIState == GUIState.ViewM
                    ||
                    (
                        MGUI.UIState == GUIState.ViewOrder && !MGUI.WideScreen && GO_TableOrder.stt == Stt.Mini
                        || 
                        MGUI.UIState == GUIState.ViewOrder && MGUI.WideScreen && GO_TableOrder.stt == Stt.Dock
                   ))
                {
                    ViewMenu.LockMenu();
                }
            }
        }
        
        else if (action == -2)//swipe down
        {
            if (MGUI.UIState == GUIState.ViewBar)//------------bar
            {
                goBar.SwitchBarDisplayStyle();
                
                return;
            }
            if (ViewMenu.locked == true)
            {
                // Unlocking needs a longer swipe, past half the height; for example, -400 at
                // height 800.
                if (gesture.Move.y < whl.height * -0.5f)
                    ViewMenu.UnLockMenu();
            }
            else
            {
                if (MGUI.UIState == GUIState.ViewT
                    ||
                    MGUI.UIState == GUIState.ViewM
                    ||
                    (
                        MGUI.UIState == GUIState.ViewOrder && !MGUI.WideScreen && GO_TableOrder.stt == Stt.Mini
                        || 
                        MGUI.UIState == GUIState.ViewOrder && MGUI.WideScreen && GO_TableOrder.stt == Stt.Dock
                    ))
					kbSearch.Show();
            }
        }
    }


}
