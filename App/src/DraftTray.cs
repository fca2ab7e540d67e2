/*
 * Slides a draft tray vertically between hide, peek and open positions. Drag and drop calls and
 * NGUI pointer events set the flags. Each frame, Update derives a target position from those flags
 * and eases toward it. Once close to the target, DoneMoving sets the widget depth; at the hide
 * position it recentres the guide button and deactivates the tray. Drop binds a table to the dummy
 * table shown inside the tray.
 */
using UnityEngine;
using POS;
using POS.Business;


public class DraftTray : MonoBehaviour
{
    public UIWidget wg;

    public EntityTable dumTable;


    public float posHide;
    public float posPeek;
    public float posOpen;

    public bool		outsideDrag;
    public bool		filled;
    public bool     manualOpened;
    public bool     hovered;
    public float targetPos;
    public bool	    draggingDummyTable;

    public Transform buttGuide;
    public Transform buttPrev;
    public Transform buttNext;


    public void StartDragging()
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        
        outsideDrag = true;

        // Places buttGuide relative to the tray's x plus 110 while something is dragged from
        // outside.
        MT.VecPos(buttGuide, 1, transform.localPosition.x + 110);
    }
    public void CancelDrag()
    {
        outsideDrag = false;
    }
    public void Drop(Table dbRef)
    {
        outsideDrag = false;
        filled = true;
        dumTable.BindDBRef(dbRef);
        dumTable.gameObject.SetActive(true);
    }

    void OnDrag(Vector2 delta)
    {
        // An upward drag opens the tray manually. A downward drag closes it and sets the widget
        // depth to 3.
        if( delta.y > 0 ) 
        {
            manualOpened = true;
        } 
        else 
        { 
            wg.depth = 3;

            manualOpened = false;
        } 
    }
    void OnClick()
    {
        manualOpened = !manualOpened;
    }

    void OnDragOver()
    {
        hovered = true;
    }
    void OnDragOut()
    {
        hovered = false;
    }

    void Update()
    {
        // A manual open wins unless the dummy table is being dragged. In the else branch, the last
        // check forces peek whenever draggingDummyTable is set.
        if (manualOpened && !draggingDummyTable)
        {
            targetPos = posOpen;

        }
        else
        {
            if (!outsideDrag && !filled)
            {
                targetPos = posHide;
            }
            if (!outsideDrag && filled)
            {
                targetPos = posPeek;
            }
            else if (outsideDrag && !hovered)
            {
                targetPos = posPeek;
            }
            else if (hovered && !draggingDummyTable)
            {
                targetPos = posOpen;
            }
            if (draggingDummyTable)
            {
                targetPos = posPeek;
            }            
        }
        
        // At 60 fps the lerp factor is about 0.33, so the tray covers a third of the remaining
        // distance each frame. Within 3 units it stops moving and DoneMoving runs every frame.
        if( Mathf.Abs(transform.localPosition.y -  targetPos) > 3) 
        {
            MT.VecPos(transform, 2, Mathf.Lerp(transform.localPosition.y,  targetPos,  Time.deltaTime * 20));
        }
        else
        {
            DoneMoving();
        }
    }

    void DoneMoving()
    {
        if(manualOpened)
            wg.depth = 1;
        else
            wg.depth = 3;


        if (targetPos == posHide) {
            // Centres the guide between the prev and next buttons; for example, x -100 and 100
            // give 0.
            MT.VecPos(buttGuide, 1, buttPrev.localPosition.x + (buttNext.localPosition.x - buttPrev.localPosition.x) * 0.5f);

            gameObject.SetActive(false);
        }
    }
    

    /// <summary>
    /// Clears every flag, empties the dummy table and puts the tray straight at the hide position
    /// without easing.
    /// </summary>
    public void ReSetTray()
    {
        outsideDrag = filled = 
            manualOpened = hovered = false;
        
        dumTable.ReSet();

        dumTable.gameObject.SetActive(false);

        //lock draft tray location
        MT.VecPos(transform, 2, posHide);

        MT.VecPos(buttGuide, 1, buttPrev.localPosition.x + (buttNext.localPosition.x - buttPrev.localPosition.x) * 0.5f);

        gameObject.SetActive(false);
    }
}
