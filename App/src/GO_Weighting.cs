/*
 * Weighing dialog for a menu item. While shown, Update reads the weight either from the scale
 * every 0.3 seconds or, in manual mode, from the text typed in the key box. It then sets the price
 * as weight times WeightingItem.Price and redraws the layout. Manual mode is forced off PC and
 * turns on when the user selects the box. The Done button appears only for a positive weight.
 * ConfirmWeight hides the dialog, raises OnPicked_Decimal with the weight and then clears all
 * handlers. Layout_Weighting and Trans_Weighting hold back-references that OnInit fills in.
 */
using System;
using UnityEngine;
using POS;
using POS.Business;


public class GO_Weighting : StaticGraphicalObject<GO_Weighting>
{
    public Layout_Weighting layout;

    public Trans_Weighting trans;

    /// <summary>
    /// Must be set before the dialog shows, since Update and OnDoLayout read its Price and Name.
    /// </summary>
    public static MenuItem WeightingItem;


    /// <summary>
    /// Realtime after which the next scale read is allowed.
    /// </summary>
    double nextWeighting;

    /// <summary>
    /// Once true, the weight comes from the text box until OnReSet or ConfirmWeight clears it.
    /// </summary>
    internal bool manualWeight = false;

    internal decimal curWeight;

    internal RMS.Data.Price curPrice;
    
    /// <summary>
    /// Handlers are dropped after each confirm and on reset, so each subscription serves one pick.
    /// </summary>
    public static event EventHandler<OnPicked_Decimal_EventArgs> OnPicked_Decimal;


    //=================================================================================

    protected override void OnInit()
	{
        Layout = layout;
        layout.GO = layout.go = this;

        Trans = trans;
        trans.GO = trans.go = this;

        Rect.alpha = 0;

        Trans.GrTransObj.SetActive(false);

        ContentGr.SetActive(false);
	}

    protected override void OnShow()
    {
        MGUI.UIState = GUIState.Weighting;

        ContentGr.SetActive(true);

        Rect.alpha = 0;

        layout.butt_Done.SetActive(false);

        Trans.FindTargetTransform();
    }

    protected override void OnHide()
    {
        layout.kbBox_Weighting.ReSet();

        MGUI.InTransition = false;

        Rect.alpha = 0;
    }

    protected override void OnDoneWaitTransition()
    {
        if (vState == ViewState.Hidden)
        {
            Trans.GrTransObj.SetActive(false);

            ContentGr.SetActive(false);
        }
    }

    protected override void OnTurnVisible()
    {
        Rect.alpha = 1;
    }


    void Update()
    {
        if (vState != ViewState.Shown)
            return;

        if (!Operator.isOnPC)
            manualWeight = true;
        
        if (manualWeight)
        {
            // A failed parse sets curWeight to 0, so empty or non-numeric text gives a zero price
            // and does not turn Done on.
            decimal.TryParse(
                layout.kbBox_Weighting.strVal, out curWeight);
            
            curPrice = curWeight * WeightingItem.Price;

            layout.DoLayout();

            if (curWeight > 0 &&
                !layout.butt_Done.activeSelf)
            {
                layout.butt_Done.SetActive(true);
            }
        }
        else
        {

            if (Time.realtimeSinceStartup <= nextWeighting)
                return;

            // Example: a read at realtime 10.0 blocks the next read until after 10.3.
            nextWeighting = Time.realtimeSinceStartup + 0.3;

            curWeight = OrderedItem.DoScale();

            curPrice = curWeight * WeightingItem.Price;


            if (curWeight <= 0)
            {
                if(layout.butt_Done.activeSelf)
                    layout.butt_Done.SetActive(false);
            }
            else
                if (!layout.butt_Done.activeSelf)
                {
                    layout.butt_Done.SetActive(true);
                }

            layout.DoLayout();


            // check if user has changed explicit weight manually
            if (layout.kbBox_Weighting.selected)
            {
                manualWeight = true;

                // Strips the unit, so "1.25 kg" becomes "1.25", which the manual branch then
                // parses.
                layout.kbBox_Weighting.valNote =
                layout.kbBox_Weighting.strVal =
                layout.kbBox_Weighting.lb.text =
                    layout.kbBox_Weighting.valNote
                    .Replace(" kg", string.Empty); //the presented value, before "kg" unit string is added

                layout.DoLayout();
            }
        }
	}

    public void DeselectKeyBox()
    {
        layout.kbBox_Weighting.Selection(false); 

        if(MGUI.KeyBoardVisible)
            MGUI.UICloseKeyBoard();
    }

    public void CloseOrCloseKeyBoard()
    {
        DeselectKeyBox();

        MGUI.UIGoBack(); // hide; 
    }

    protected override void OnReSet()
    {
        manualWeight = false;

        OnPicked_Decimal = null;
    }

    public void ConfirmWeight()
    {
        // Non-positive weights are refused with a toast, and the dialog stays open.
        if (curWeight <= 0)
        {
            MGUI.Toast(ToastType.Overide, 2, "Cân nặng không thể nhỏ hơn hoặc bằng 0");
            
            return;
        }

        DeselectKeyBox();
        
        // The dialog goes back before handlers run, and they are cleared right after.
        MGUI.UIGoBack(); // hide;

        
        if (OnPicked_Decimal != null)
        {
            OnPicked_Decimal(this, new OnPicked_Decimal_EventArgs(curWeight));
        }

        OnPicked_Decimal = null;
    


        //---------------------------------------------------
        manualWeight = false;
    }





}

[Serializable]
public class Layout_Weighting : Layout
{

    internal GO_Weighting go;

    public KBBox kbBox_Weighting;

    public UILabel lb_Title;

    public UILabel lb_Detail;

    public GameObject butt_Done;


    //=================================================================================

    protected override void OnInitLayout()
	{
      
        butt_Done.SetActive(false);
	}

    protected override void OnDoLayout()
	{
        // Skips drawing until Update has computed a price.
        if (go.curPrice == null)
            return;

        lb_Title.text = GO_Weighting.WeightingItem.Name + "\n" + GO_Weighting.WeightingItem.Price;


        // In manual mode the box text is left as the user typed it.
        if(!go.manualWeight)
            kbBox_Weighting.lb.text = kbBox_Weighting.valNote = (go.curWeight + " kg"); 

        lb_Detail.text = go.curPrice.ToString();
    }
}

[Serializable]
public class Trans_Weighting : Transistor
{
    public static Vector3 StartVector3;

    internal GO_Weighting go;

    public TweenPosition twPos;


    //==========================================
    protected override void OnFindTargetTransform()
    {
		// The tween starts from StartVector3 offset by -40 through MT.VecAdd, and that point is
		// recorded as the tween start.
		twPos.transform.position = StartVector3;

        MT.VecAdd(twPos.transform, 2, -40);
        
		//==========
	    twPos.SetStartToCurrentValue();
	}
}
