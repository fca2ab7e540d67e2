/*
 * A clickable item row inside a bars ticket. It routes a click according to the global bar input
 * mode. While a send time is pending, it fills an indicator each frame and hands itself to its
 * adapter once that time has passed. OnInit links the adapter and layout back to this object, and
 * runs from the base Init before the layout is initialised.
 */
using System;
using UnityEngine;

public class GO_BarsItem : GraphicalObject
{
    ////
    // Priv and Pub
    ////
    public GO_BarsTicket goTicket;
    public Adapter_BarsItem adapter;
    public Layout_BarsItem layoutC;

    /// <summary>
    /// Zero means nothing is pending. Any other value is a RealTime timestamp that Update compares
    /// with RealTime.time.
    /// </summary>
    public float timeToSend = 0;

    ////
    // Init
    ////
    public GO_BarsItem()
    {
    }

    protected override void OnInit()
    {
        adapter.GO = adapter.go = this;
        //
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
    }

    protected override void OnDestruct()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    ////
    // On Click And Update Stuffs
    ////
    public void OnBeClicked()
    {
        // Keyboard mode defers to the bar's own input check through the static GO_Bar instance,
        // and Mouse mode ignores the click. Every other mode falls through to the ticket-level or
        // item-level handling below.
        if (SettingExe_BarInput.mode == BarInputMode.Keyboard)
        {
            StaticGraphicalObject<GO_Bar>.s.settingExeBarInput.CheckInput();
        }
        else if (SettingExe_BarInput.mode == BarInputMode.Mouse)
        {
            return;
        }
        else
        {
            // Right-button and middle-button releases never reach the ticket or the layout.
            if (Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
            {
                return;
            }

            if (SettingExe_BarInput.mode != BarInputMode.EachItem)
            {
                goTicket.OnBeClicked();
            }
            else
            {
                layoutC.ItemMouseUp(true);
            }
        }
    }

    private void Update()
    {
        if (timeToSend == 0)
        {
            if (layoutC.iconMark.fillAmount > 0)
            {
                layoutC.iconMark.fillAmount = 0;
            }
        }
        else
        {
            // The fill is 1 minus the remaining time divided by 2 seconds. For example, 2 s before
            // timeToSend the fill is 0, 1 s before it is 0.5, and at timeToSend it is 1.
            layoutC.iconMark.fillAmount = 1 - ((timeToSend - RealTime.time) / 2f);
            if (RealTime.time > timeToSend)
            {
                // This runs on every frame in which the time has passed and timeToSend is still
                // non-zero.
                adapter.GO = adapter.go = this;
                adapter.RegisterUpdate();
            }
        }
    }
}
