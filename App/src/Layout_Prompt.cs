/*
 * Lays out the prompt dialog. Cell i is bound to the prompt adapter's button i. The message and
 * detail labels and every cell are then offset by the padding, and reset clears both label texts.
 */
using System;


using System.Xml.Serialization;

using UnityEngine;

using Shark;


[System.Serializable]
public class Layout_Prompt : LayoutList
{
    internal GO_Prompt go;

    public UILabel lbMessage;
    public UILabel lbDetail;


    protected override void OnOnDoLayout()
    {
        CreateCellObjects();
        ReArrange();
    }

    protected override void OnCreateCellObjects()
    {
        // Cells.Count must not exceed go.adapter.curChildAdapters.Count. Trans_Prompt sets
        // NeededCellCount to exactly that count.
        for (var i=0; i<Cells.Count;++i)
        {
            Cells[i].Init();
            // The same adapter is stored both as the generic cell adapter and in the cell's typed
            // field.
            Cells[i].Adapter = ((GO_PromptCell)Cells[i]).AdapterPromptCell = go.adapter.curChildAdapters[i];
            Cells[i].LayOuting();
        }
    }

    protected override void OnReArrange()
    {
        // Component 2 of the message label gets +Padding, while the detail label and each cell get
        // -Padding.
        MT.VecAdd(lbMessage.transform, 2,  Padding);
        MT.VecAdd(lbDetail.transform,  2, -Padding);
        for (var i = 0; i < Cells.Count; ++i) MT.VecAdd(Cells[i].transform, 2, -Padding);
    }

    protected override void OnOnReSet()
    {
        lbDetail.text = lbMessage.text = string.Empty;
    }
}
