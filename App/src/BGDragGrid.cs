/*
 * Forwards press and drag events on the background to the table view or the menu view, so dragging
 * empty space moves that grid. LockMove is set while a drag is in progress and cleared on press,
 * on release and on drag end.
 */
using UnityEngine;

public class BGDragGrid : MonoBehaviour 
{

    public ViewTable viewT;
    public ViewMenu viewM;
    



	void OnPress(bool isPressed)
	{
        MGUI.UICloseKeyBoard();

        // Press handling picks the view by UIState. The drag handlers below pick it by which
        // gridParent is active.
        if (MGUI.UIState == GUIState.ViewT)
        {
            viewT.LockMove = false;
            
            if (!isPressed)
            {
                // On release, the view checks where the drag left it.
                viewT.CheckDraggedPos();
            }
        }
		else if (MGUI.UIState == GUIState.ViewM)
		{
			viewM.LockMove = false;
            
            if (!isPressed)
            {
                viewM.CheckDraggedPos();
			}
		}
	}

	void OnDrag(Vector2 delta)
	{

        if (viewT.gridParent.gameObject.activeSelf)
		{
			viewT.OnDraggedByEntity(delta);

            viewT.LockMove = true;
		}
		else if (viewM.gridParent.gameObject.activeSelf)
		{
			viewM.OnDraggedByEntity(delta);

			viewM.LockMove = true;
		}
	}


    void OnDragEnd()
    {
        if (viewT.gridParent.gameObject.activeSelf)
		{
            viewT.LockMove = false;
		}
		else if (viewM.gridParent.gameObject.activeSelf)
		{
            viewM.LockMove = false;
        }
    }
}
