/*
 * Drives the prompt dialog view. Init links the layout and transition to this object and hides the
 * content. OnShow takes the pending prompt from MGUI.CurPrompt, clears that slot and computes the
 * target size. The view stays transparent until OnTurnVisible, and once hidden its objects are
 * deactivated.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;

using RMS.Data;
using Shark;


public class GO_Prompt : StaticGraphicalObject<GO_Prompt>
{
    public Adapter_Prompt adapter;
    public Layout_Prompt layoutL;
    public Trans_Prompt trans;

    protected override void OnInit()
    {
        adapter = null;

        Layout = layoutL;
        layoutL.GO = layoutL.go = this;

        Trans = trans;
        trans.GO = trans.go = this;

        Rect.alpha = 0;

        Trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
    }

    protected override void OnShow()
    {
        // A PromptUpdate state is left in place. Any other state becomes Prompt.
        if (MGUI.UIState != GUIState.PromptUpdate)
        {
            MGUI.UIState = GUIState.Prompt;
        }

        ContentGr.SetActive(true);

        // The pending prompt is used up here, so one must be placed in MGUI.CurPrompt before each
        // showing. This assignment has to come before FindTargetTransform, because Trans_Prompt
        // reads go.adapter.
        Adapter = adapter = MGUI.CurPrompt;
        Adapter.GO = this;
        MGUI.CurPrompt = null;

        Trans.FindTargetTransform();

        Rect.alpha = 0;
    }

    protected override void OnHide()
    {
        MGUI.InTransition = false;
        // The shared state list is changed under its lock.
        lock (MGUI._UIStatesList)
        {
            MGUI._UIStatesList.Remove(GUIState.Prompt);
        }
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

    protected override void OnReSet()
    {
        adapter = null;
    }
}
