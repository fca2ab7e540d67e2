/*
 * A staff cell whose click passes the cell to GO_Action.LoginThis. Its adapter takes the display
 * name from the Staff record, and its layout prints that name. LoadIMG either decodes the staff's
 * stored image bytes into a fresh texture or falls back to the default texture when the staff
 * reports no loaded image.
 */
using POS.Business;
using RMS.Common;
using System;
using UnityEngine;

public class GO_ActionCell : GraphicalObject
{
    ////
    // Priv and Pub
    ////
    public Adapter_ActionCell adapter;
    public Layout_ActionCell layoutC;
    ////
    // MonoBehavior
    ////
    public GO_ActionCell()
    {
    }
    protected override void OnInit()
    {
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
    }
    ////
    // On...
    ////
    public void OnClick()
    {
        GO_Action.LoginThis(this);
    }
}

[Serializable]
public class Adapter_ActionCell : Adapter
{
    internal GO_ActionCell go;
    internal Staff staff;

    public Adapter_ActionCell(Staff gStaff)
    {
        staff = gStaff;
        // Name is the text the layout's label shows. Base LayOuting also uses it to rename the
        // GameObject.
        Name = staff.Name;
    }
}

[Serializable]
public class Layout_ActionCell : LayoutCell
{
    internal GO_ActionCell go;
    public UILabel lb;
    public UITexture img;
    public Texture defaultImg;
    private bool imageLoaded = false;
    public DateTime imgLastUpdate = GlobalSettings.BeginOfTime;

    protected override void OnOnDoLayout()
    {
        // The label shows "?" when the owner has no adapter or the adapter's name is null.
        lb.text = GO.Adapter?.Name ?? "?";
    }

    public void LoadIMG()
    {
        if (!go.adapter.staff.ImageLoaded)
        {
            img.mainTexture = defaultImg;
        }
        else
        {
            imageLoaded = true;
            // 64x64 is only the starting size, because Texture2D.LoadImage replaces both the size
            // and the pixels with those of the decoded image.
            Texture2D texture = new Texture2D(64, 64, MGUI.TextureFormat, false, false);
            texture.LoadImage(go.adapter.staff.ImageData);

            img.mainTexture = texture;
            // This records the staff image timestamp that is now displayed. Its starting value is
            // GlobalSettings.BeginOfTime.
            imgLastUpdate = go.adapter.staff.LastImageUpdate;
        }
    }
}
