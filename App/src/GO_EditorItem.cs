/*
 * Runs the item editor view shown over the table order panel. Showing it hides the order content
 * and extends the order's back-to-table timer; once the hide transition finishes, that content is
 * restored. Delete and apply act through the adapter, hide this view, mark the order changed and
 * stop its list from spawning new cells. A keyboard-input handler registered once in OnInit keeps
 * extending the order timer while the editor is shown.
 */
using System.Collections.Generic;

public class GO_EditorItem : StaticGraphicalObject<GO_EditorItem>
{
    public Adapter_EditorItem adapter;
    public Layout_EditorItem layout;
    public Trans_EditorItem trans;
    
    protected override void OnInit()
    {
        Adapter = adapter;
        adapter.GO = adapter.go = this;
        Layout = layout;
        layout.GO = layout.go = this;
        Trans = trans;
        trans.GO = trans.go = this;
        
        // hide in world space
        Rect.alpha = 0;
        Trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
        
        KBInput.OnKBInput += delegate(object s, GenericEventArgs a) {
            // Extends only while the timer is running, since a zero value means it is not armed.
            if (vState == ViewState.Shown && GO_TableOrder.TimeToBackToTableView != 0)
                GO_TableOrder.ExtendTimeToBackToTableView();
        };
    }
    
    protected override void OnShow()
    {
        MGUI.UIState = GUIState.EditorItem;
        ContentGr.SetActive(true);
        Rect.alpha = 0;
        GO_TableOrder.ExtendTimeToBackToTableView();
        StaticGraphicalObject<GO_TableOrder>.ContentGr.SetActive(false);
        Trans.FindTargetTransform();
    }
    
    protected override void OnHide()
    {
        MGUI.InTransition = false;
        Rect.alpha = 0;
        GO_TableOrder.ExtendTimeToBackToTableView();
    }
    
    protected override void OnDoneWaitTransition()
    {
        if (vState == ViewState.Hidden) {
            Trans.GrTransObj.SetActive(false);
            ContentGr.SetActive(false);
            StaticGraphicalObject<GO_TableOrder>.ContentGr.SetActive(true);
            // When the order was not changed, EditorItem is removed from MGUI._UIStatesList while
            // holding a lock on that list.
            if (!GO_TableOrder.changed)
                lock (MGUI._UIStatesList) MGUI._UIStatesList.Remove(GUIState.EditorItem);
        }
    }
    
    protected override void OnTurnVisible()
    {
        Rect.alpha = 1;
    }
    
    public void DeleteItem()
    {
        DeselectKeyBox();
        // Key boxes are deselected even when deletion is not permitted, whereas ApplyEditItem
        // checks permission first.
        if (!MCheck.CanDelete) return;
        adapter.DeleteItem();
        Hide();
        StaticGraphicalObject<GO_TableOrder>.s.MarkChanged(true);
        StaticGraphicalObject<GO_TableOrder>.s.layoutL.DontSpawnNewCells = true;
    }
    
    public void ApplyEditItem()
    {
        if (!MCheck.CanEditItem) return;
        DeselectKeyBox();
        adapter.ApplyEditItem();
        Hide();
        StaticGraphicalObject<GO_TableOrder>.s.MarkChanged(true);
        StaticGraphicalObject<GO_TableOrder>.s.layoutL.DontSpawnNewCells = true;
    }
    
    public void DeselectKeyBox()
    {
        layout.kbBoxDisc.Selection(false);
        layout.kbBoxFee.Selection(false);
        layout.kbBoxNote.Selection(false);
        if (MGUI.KeyBoardVisible)
            MGUI.UICloseKeyBoard();
    }
    
    public void CloseOrCloseKeyBoard()
    {
        DeselectKeyBox();
        MGUI.UIGoBack();
    }
}
