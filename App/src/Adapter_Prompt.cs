/*
 * Holds the data for a prompt dialog: a message, a detail text and one cell adapter per button.
 * The first constructor gives a single "OK" button with no target or method. The second builds one
 * button per title from three parallel arrays and can append a localized Cancel button.
 * Layout_Prompt binds these cells in list order, and reset empties the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


using POS.Business;

using RMS.Data;

using Shark;


[System.Serializable]
public class Adapter_Prompt : Adapter
{
    public string message;
    public string detail;

    public List<Adapter_PromptCell> curChildAdapters = new List<Adapter_PromptCell>();

    public Adapter_Prompt(string gMessage, string gDetail)
    {
        message = gMessage;
        detail  = gDetail;


        // The default button has a null target and method.
        curChildAdapters.Add(new Adapter_PromptCell("OK", null, null));
    }

    public Adapter_Prompt(bool hasCancel, string gMessage, string gDetail, string[] gTitles,
                          MonoBehaviour[] gExeTargets, string[] gMethods)
    {
        message = gMessage;
        detail  = gDetail;

        // gExeTargets and gMethods are read at the same index as gTitles, so each must be at least
        // as long as gTitles.
        for (var i = 0; i<gTitles.Length; ++i)
        {
            curChildAdapters.Add(new Adapter_PromptCell(gTitles[i], gExeTargets[i], gMethods[i]));
        }

        // Cancel is added after the given buttons, so it is always the last cell.
        if (hasCancel) curChildAdapters.Add(new Adapter_PromptCell(
            Localization.Get("str-Cancel"), null, null));
    }

    protected override void OnReSet()
    {
        curChildAdapters.Clear();
    }
}
