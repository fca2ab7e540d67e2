/*
 * One row of the app settings screen. Left and right clicks step the adapter's float curValue with
 * wrap-around, ask the setting's executioner to preview the change, and relay out the row. The
 * layout then shows the localized title and the current option. OnInit derives limitRange from the
 * value type: list settings span their option keys and binary settings span 0 to 1. Other types
 * keep the range they were given.
 */
using RMS.Common;
using System;
using System.Collections.Generic;
using UnityEngine;
////
// App Settings
////

public class GO_AppSettingsCell : GraphicalObject
{
    ////
    // Priv and Pub
    ////
    public GO_AppSettings goAppSettings;
    public Adapter_AppSettingsCell adapter;
    public Layout_AppSettingsCell layoutC;
    ////
    // MonoBehavior
    ////
    public GO_AppSettingsCell()
    {
    }
    protected override void OnInit()
    {
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
        // Registering the adapter with the base means Show binds its data, Hide resets it, and
        // LayOuting renames the GameObject from its Name.
        Adapter = adapter;
        adapter.GO = adapter.go = this;
        if (adapter.valueType == SettingValueType.sList)
        {
            // For example, three option keys give a range of 0 to 2.
            adapter.limitRange = new Vector2(0, adapter.optionnamekeys.Count - 1);
        }
        else if (adapter.valueType == SettingValueType.Binary)
        {
            adapter.limitRange = new Vector2(0, 1);
        }
    }
    ////
    // OnClick
    ////
    public void ClickLeft()
    {
        // Stepping left from 0 wraps to limitRange.y, which is 2 for a three-option list.
        // limitRange.x is never read, so the lower end is always 0.
        if (adapter.curValue > 0)
        {
            adapter.curValue -= 1;
        }
        else
        {
            adapter.curValue = adapter.limitRange.y;
        }
        // The executioner marks the setting as changed and refreshes the settings list before this
        // row relays out.
        adapter.executioner.PreviewSetting();
        LayOuting();
    }
    public void ClickRight()
    {
        // Stepping right from limitRange.y wraps back to 0, so a binary setting simply toggles.
        if (adapter.curValue < adapter.limitRange.y)
        {
            adapter.curValue += 1;
        }
        else
        {
            adapter.curValue = 0;
        }
        adapter.executioner.PreviewSetting();
        LayOuting();
    }
}

[Serializable]
public class Adapter_AppSettingsCell : Adapter
{
    internal GO_AppSettingsCell go;

    public string namekey;
    public SettingValueType valueType;
    public Vector2 limitRange;
    public float defaultValue;
    public float curValue;
    public SettingExecutioner executioner;
    public List<string> optionnamekeys = new List<string>();
}

[Serializable]
public class Layout_AppSettingsCell : LayoutCell
{
    internal GO_AppSettingsCell go;
    public UILabel lbTitle;
    public UILabel lbValue;

    protected override void OnOnDoLayout()
    {
        lbTitle.text = Localization.Get(go.adapter.namekey);
        if (go.adapter.valueType == SettingValueType.sList)
        {
            // curValue is a float, so it is rounded before it indexes the option keys. The clicks
            // keep it within 0 to Count-1 as set up in OnInit.
            int curNum = Mathf.RoundToInt(go.adapter.curValue);
            lbValue.text = Localization.Get(go.adapter.optionnamekeys[curNum]);
        }
        else if (go.adapter.valueType == SettingValueType.Binary)
        {
            // Only exactly 1 shows Yes; any other value shows No. Value types other than list and
            // binary leave lbValue untouched.
            lbValue.text = Localization.Get(go.adapter.curValue == 1 ? "st-var-Yes" : "st-var-No");
        }
    }
}
