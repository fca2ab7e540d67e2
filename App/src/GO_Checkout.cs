/*
 * Drives the checkout view's lifecycle. OnInit links the adapter, layout and transition parts back
 * to this object and hides the view, and OnShow switches MGUI into the checkout state and resets
 * it. When a show transition finishes, a 40-second auto close is armed; when a hide transition
 * finishes, the graphics are deactivated. Update polls that deadline and goes back one UI step
 * once it passes, provided the cash box had no interaction; a zero autoCloseTime means disarmed.
 */
using System.Linq;
using UnityEngine;

using Business = POS.Business;
using Data = RMS.Data;

public class GO_CheckOut : StaticGraphicalObject<GO_CheckOut>
{
    public Adapter_CheckOut adapter;
    public Layout_CheckOut layout;
    public Trans_CheckOut trans;
    
    public float TimeToBackToTableView;
    public float autoCloseTime;
    
    protected override void OnInit()
    {
        Adapter = adapter;
        // Each part gets both its base GO reference and its typed go field.
        adapter.GO = adapter.go = this;
        Layout = layout;
        layout.GO = layout.go = this;
        Trans = trans;
        trans.GO = trans.go = this;
        
        // hide in world space
        Rect.alpha = 0;
        Trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
    }
    
    protected override void OnShow()
    {
        MGUI.UIState = GUIState.ViewCheckOut;
        ContentGr.SetActive(true);
        Rect.alpha = 0;
        TimeToBackToTableView = 0;
        Trans.FindTargetTransform();
    }
    
    protected override void OnHide()
    {
        // Sets the tween's from point above the screen, at 1.3 times the MGUI.whl height.
        trans.twPos.from = new Vector3(0, MGUI.whl.height * 1.3f, 0);
        MGUI.InTransition = false;
        Rect.alpha = 0;
    }
    
    protected override void OnDoneWaitTransition()
    {
        if (vState == ViewState.Showing) {
            // The deadline is 40 seconds of RealTime after the show transition completes.
            autoCloseTime = RealTime.time + 40f;
            vState = ViewState.Shown;
        } else if (vState == ViewState.Hidden) {
            Trans.GrTransObj.SetActive(false);
            ContentGr.SetActive(false);
        }
    }
    
    protected override void OnTurnVisible()
    {
        Rect.alpha = 1;
    }

    public void DeselectKeyBox()
    {
        layout.kbBoxCash.Selection(false);
        if (MGUI.KeyBoardVisible)
            MGUI.UICloseKeyBoard();
    }
    
    public void CloseOrCloseKeyBoard()
    {
        DeselectKeyBox();
        MGUI.UIGoBack();
    }
    
    public void BackUntilTable()
    {
        if (MGUI.KeyBoardVisible)
            MGUI.UICloseKeyBoard();
        MGUI.UIGoBack();
        // Clearing the deadline keeps Update from issuing a second go-back.
        autoCloseTime = 0;
    }

    void Update()
    {
        if (vState != ViewState.Shown)
            return;
        if (MGUI.UIState != GUIState.ViewCheckOut)
            return;
        if (autoCloseTime == 0)
            return;
        if (RealTime.time < autoCloseTime)
            return;
        if (layout.kbBoxCash.hadInteraction)
            return;
        
        if (MGUI.KeyBoardVisible)
            MGUI.UICloseKeyBoard();
        MGUI.UIGoBack();
        autoCloseTime = 0;
    }
}
