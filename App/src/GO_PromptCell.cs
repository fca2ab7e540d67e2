/*
 * One option of the shared GO_Prompt: the adapter stores a title, a target MonoBehaviour and a
 * method name. A click sends that method name to the target with SendMessage and then hides the
 * prompt. The layout recasts the base Adapter into AdapterPromptCell and shows the title.
 */
using System;
using POS.Business;
using UnityEngine;

public class GO_PromptCell : GraphicalObject
{
      
    public GO_Prompt go_Prompt;
    public Layout_PromptCell LayoutC_PromptCell;
    public Adapter_PromptCell AdapterPromptCell;


    protected override void OnInit()
        {
            LayoutC_PromptCell.GO = LayoutC_PromptCell.go = this;
            Layout = LayoutC_PromptCell;
        }

    public void OnClick()
    {
        // Comparing as MonoBehaviour uses Unity's null check, so a destroyed target is skipped as
        // well as a missing one.
        if (this.AdapterPromptCell.exeTarget != (MonoBehaviour) null)
            this.AdapterPromptCell.exeTarget.SendMessage(this.AdapterPromptCell.method);
        // The prompt is hidden whether or not a message was sent.
        StaticGraphicalObject<GO_Prompt>.Hide();
    }
}

[Serializable]
public class Adapter_PromptCell : Adapter
{
    public string title;
    public string method;
    public MonoBehaviour exeTarget;


    public Adapter_PromptCell(string gTitle, MonoBehaviour gExeTarget, string gMethod)
  {
        this.Name = this.title = gTitle;
        this.exeTarget = gExeTarget;
        this.method = gMethod;
  }
}

[Serializable]
public class Layout_PromptCell : LayoutCell
{
        
    internal GO_PromptCell go;
    public UILabel lb;

        

    protected override void OnOnDoLayout()
    {
        go.AdapterPromptCell = (Adapter_PromptCell)go.Adapter;
        string s;
        // The title also becomes the GameObject's name in the scene hierarchy.
        go.gameObject.name = s = go.AdapterPromptCell.title;
        lb.text = s;
    }
}
