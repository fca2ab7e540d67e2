/*
 * Drives the finished-orders transition in two modes, chosen by MGUI.UIState. The date list shows
 * the date background and starts from a fixed point near the bottom right. The order list starts
 * from the chosen date cell, sized by the cell prefab.
 */
using UnityEngine;


[System.Serializable] public class Trans_FinishedDatesOrders : Transistor {
    [System.NonSerialized] internal GO_FinishedDatesOrders go;

    public TweenWidth    twW;
    public TweenHeight   twH;
    public TweenPosition twPosDA;
    public TweenPosition twPosFO;

    protected override void OnFindTargetTransform() {
        GrTransObj.SetActive(true);
        if(MGUI.UIState == GUIState.ViewFODates)
        {
            go.layoutGF.bgDA.gameObject.SetActive(true);
            go.layoutGF.bgFO.gameObject.SetActive(false);
            twPosDA.from = new Vector3(MGUI.whl.width*.5f-300, MGUI.whl.height*-.5f+30);
        }
        else if(MGUI.UIState == GUIState.ViewFO){
            go.layoutGF.bgFO.gameObject.SetActive(true);
            twW.from = Mathf.RoundToInt(go.layoutGF.prefabSize.x);
            go.layoutGF.bgFO.width  = Mathf.RoundToInt(go.layoutGF.prefabSize.x);
            twH.from = Mathf.RoundToInt(go.layoutGF.prefabSize.y);
            go.layoutGF.bgFO.height  = Mathf.RoundToInt(go.layoutGF.prefabSize.y);
            // Starts from the chosen date cell's position, shifted by half the prefab width and
            // minus half its height.
            twPosFO.from = new Vector3(go.chosenDACell.transform.localPosition.x + go.layoutGF.prefabSize.x*.5f, go.chosenDACell.transform.localPosition.y + go.layoutGF.prefabSize.y*-.5f);

        }
    }

    /// <summary>
    /// When a transition ends with the view shown and the state back on the date list, control
    /// returns to the dates.
    /// </summary>
    protected override void OnDoneTransition() {
        if(GO.vState == ViewState.Shown && MGUI.UIState == GUIState.ViewFODates)
        {
            go.BackToDAFromFO();
        }
    }
}
