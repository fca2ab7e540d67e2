/*
 * Guide list cell: the adapter holds a localization key, a context state and an optional prefab,
 * the layout shows the localized key, and a click asks the linked GO_Guides to show the prefab.
 */
using System;
using UnityEngine;

public class GO_GuidesCell : GraphicalObject
{

    public Layout_GuidesCell layoutC;
    public Adapter_GuideCell adapter;
    public GO_Guides goGuides;


    protected override void OnInit()
    {
        Layout = layoutC;
        layoutC.GO = layoutC.go = this;
        Adapter = adapter;
        adapter.GO = this;
    }

    void OnClick()
    {
        // Entries without a prefab ignore clicks.
        if (adapter.answearPrefab != null)
            goGuides.ShowAnswear(adapter.answearPrefab);
    }

}

[Serializable]
public class Adapter_GuideCell : Adapter
{
    public string nameKey;
    public GUIState context;
    public GameObject answearPrefab;
}

[Serializable]
public class Layout_GuidesCell : LayoutCell
{

    internal GO_GuidesCell go;
    public UILabel lb;


    protected override void OnOnDoLayout()
    {
        lb.text = Localization.Get(go.adapter.nameKey);
    }

}
