/*
 * Base for a view's show and hide animation. InitTrans caches the UIRect and UIPlayTween from the
 * transition object and deactivates it. StartShowing and StartHiding play that tween forward or
 * backward and schedule the owner's DoneWaitTransition after SettingExe_AnimSpeed.TransDuration.
 * DoneTransition then reactivates the top extra object after a show. Subclasses add behaviour
 * through the protected On… hooks.
 */
using UnityEngine;

public abstract class Transistor
{
    /// <summary>
    /// StartShowing, StartHiding and DoneTransition all dereference this owner, so it must be
    /// assigned before any of them runs.
    /// </summary>
    internal GraphicalObject GO;
    internal UIRect RectTrans;
    public GameObject GrTransObj;
    public GameObject GrOtherObjTop;
    public GameObject GrOtherObjBot;
    public UIPlayTween TwPlay;
    public Vector3 Pos;
    public Vector3 Size;

    protected Transistor()
    {
    }

    protected virtual void OnInitTrans()
    {
    }

    public void InitTrans()
    {
        // GrTransObj must be set beforehand. GraphicalObject.Init calls this after the owner's
        // OnInit.
        RectTrans = GrTransObj.GetComponent<UIRect>();
        TwPlay = GrTransObj.GetComponent<UIPlayTween>();
        GrTransObj.SetActive(false);
        if (GrOtherObjTop != null)
        {
            GrOtherObjTop.SetActive(false);
        }
        OnInitTrans();
    }

    protected virtual void OnFindTargetTransform()
    {
    }

    public void FindTargetTransform()
    {
        OnFindTargetTransform();
    }

    protected virtual void OnStartShowing()
    {
    }

    public void StartShowing()
    {
        OnStartShowing();
        TwPlay.Play(true);
        // This guard keeps a second DoneWaitTransition from being queued. If a show starts while a
        // hide's call is still pending, the earlier call fires at its original time and completes
        // whichever state is current then.
        if (!GO.IsInvoking(nameof(GO.DoneWaitTransition)))
            GO.Invoke(nameof(GO.DoneWaitTransition), SettingExe_AnimSpeed.TransDuration);
    }

    protected virtual void OnStartHiding()
    {
    }

    public void StartHiding()
    {
        // The extra objects are switched off at once, before the backward tween plays.
        OnStartHiding();
        if (GrOtherObjTop != null)
        {
            GrOtherObjTop.SetActive(false);
        }
        if (GrOtherObjBot != null)
        {
            GrOtherObjBot.SetActive(false);
        }
        TwPlay.Play(false);
        if (!GO.IsInvoking(nameof(GO.DoneWaitTransition)))
            GO.Invoke(nameof(GO.DoneWaitTransition), SettingExe_AnimSpeed.TransDuration);
    }

    protected virtual void OnDoneTransition()
    {
    }

    public void DoneTransition()
    {
        // This runs before GraphicalObject.DoneWaitTransition changes vState, so Showing here
        // means a show has just finished.
        if (GrOtherObjTop != null && GO.vState == ViewState.Showing)
        {
            GrOtherObjTop.SetActive(true);
        }
        OnDoneTransition();
    }
}
