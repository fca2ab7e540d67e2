/*
 * Runs a view lifecycle as a state machine: Init runs OnInit once from UnInitialized, Show moves
 * to Showing and calls OnShow, and Hide moves to Hiding and calls OnHide. DoneTransition then
 * settles Showing into Shown, binding data, or Hiding into Hidden. MGUI.InTransition is raised by
 * Show and lowered by DoneTransition. MCView<T, B> adds a static instance and an entity list
 * shared per closed generic type.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MCView : MonoBehaviour
{
    //Inspector Components
    public ViewState vState;
    public GameObject loadingIndicator;
    public Transform EntityParent;
    public GameObject EntityPrefab;

    
    #region Base Mechanic Frames

    //InitFrame
    public void Init()
    {
        // Repeat calls do nothing until vState is set back to UnInitialized.
        if (vState == ViewState.UnInitialized)
        {
            if (EntityPrefab) EntityPrefab.SetActive(false);
            OnInit();
            vState = ViewState.Initialized;
        }
    }
    //MoveToFrame
    public void Show()
    {
        //Can't do transition on a hidden layout
        if (vState != ViewState.Shown)
        {
            // Raised here and lowered only in DoneTransition; an uninitialized view is initialized
            // first.
            MGUI.InTransition = true;
            if (vState == ViewState.UnInitialized)
                Init();
            vState = ViewState.Showing;

            loadingIndicator.SetActive(true);
            
            OnShow();
        }
    }
    protected abstract void OnInit();
    protected abstract void OnShow();

    //MoveFromFrame
    public void Hide()
    {
        //Can't do transition on a hidden layout
        if (vState == ViewState.Hidden || vState == ViewState.Initialized) { return; }

        // Runs from Showing, Shown, Hiding or UnInitialized; it returns early for Hidden or
        // Initialized.
        vState = ViewState.Hiding;

        loadingIndicator.SetActive(false);
        OnHide();
    }
    protected abstract void OnHide();

    //BindFrame
    public void BindData()
    {
        OnBindData();
    }
    protected abstract void OnBindData();

    /// <summary>
    /// Must override OnShowData with the operation
    /// </summary>
    public void ShowData()
    {
        if (EntityPrefab) EntityPrefab.SetActive(false);
        OnShowData();
    }
    protected abstract void OnShowData();

    //MoveOffFrame
    public void DoneTransition()
    {
        // Data is bound only after a show completes, and a finished hide calls
        // MGUI.UIGoBackCallBack.
        if (vState == ViewState.Showing)
        {
            vState = ViewState.Shown;
            BindData();
        }
        else if (vState == ViewState.Hiding)
        {
            vState = ViewState.Hidden;
            MGUI.UIGoBackCallBack();
        }
        MGUI.InTransition = false;
        OnDoneTransition();
    }
    protected abstract void OnDoneTransition();

    //RePositionFrame
    public void ReArrange()
    {
        OnReArrange();
    }
    protected abstract void OnReArrange();
    #endregion
}

public abstract class MCView<T, B> : MCView where B : MCView<T,B>
{
    #region Variables
    private static MCView _s;
    public static B s { get { return _s as B; } }
    public List<GameObject> OtherObjs = new List<GameObject>();
    /// <summary>
    /// Every Awake overwrites the single static instance, so only the last-awakened view of
    /// each B is reachable through s.
    /// </summary>
    public MCView() { }
    protected virtual void Awake() { MCView<T, B>._s = this; }
    #endregion
    #region Statics
    /// <summary>
    /// Reads and writes the state of the instance stored in Awake, not of the caller.
    /// </summary>
    public static ViewState vState
    {
        get { return _s.vState; }
        set { _s.vState = value; }
    }
    #endregion
    #region Statics Funcs
    public static void Hide() { _s.Hide(); }
    public static void Show() { _s.Show(); }
    #endregion
    /// <summary>
    /// One pool per closed generic type, filled by MCPage's OnInit.
    /// </summary>
    public static List<MCEntity<T>> Entities = new List<MCEntity<T>>();
}
