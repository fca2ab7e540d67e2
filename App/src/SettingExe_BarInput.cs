/*
 * Maps the setting index 0 to 3 to a bar input mode and keeps it in the static mode field. If the
 * bar view is in the UI state list, it also forces GO_Bar into that mode, writes the index back
 * and applies the setting. CheckInput chooses touch on touch devices, or asks the user when no
 * mode is set.
 */
using UnityEngine;

public class SettingExe_BarInput : SettingExecutioner
{
    public static BarInputMode mode = BarInputMode.None;
    public GO_Bar GoBar;


    override protected void OnPostInit()
    {
        GoBar.settingExeBarInput = this;
        
        ChangeInputMode(adapter.curValue);
    }

    override protected void OnPreview()
    {
        ChangeInputMode(adapter.curValue);
    }

    override protected void OnRevertChanged()
    {
        if (changed)
        {
            ChangeInputMode(adapter.curValue);
        }
    }

    override protected void OnApply()
    {
        if (changed)
        {
            ChangeInputMode(adapter.curValue);
        }
    }

    override protected void OnReset()
    {
        ChangeInputMode(adapter.curValue);
    }







    public void ChangeInputMode(float appliedModeIndex)
    {
        // Indices outside 0 to 3 leave mode unchanged.
        if (appliedModeIndex == 0)
            mode = BarInputMode.None;
        else if (appliedModeIndex == 1)
            mode = BarInputMode.Mouse;
        else if (appliedModeIndex == 2)
            mode = BarInputMode.Touch;
        else if (appliedModeIndex == 3)
            mode = BarInputMode.EachItem;

        lock (MGUI._UIStatesList)
        {
            // Without the bar view in the state list, only the static mode changes.
            if (!MGUI._UIStatesList.Contains(GUIState.ViewBar))
                return;
        }

        // Mode None forces nothing on GO_Bar, but the setting is still marked changed and applied.
        if (mode == BarInputMode.Mouse)
        {
            GoBar.ForceUseMouse();

            adapter.curValue = 1;
        }
        else if (mode == BarInputMode.EachItem)
        {
            GoBar.ForceClickOnEachItem();

            adapter.curValue = 3;
        }
        else if (mode == BarInputMode.Touch)
        {
            GoBar.ForceUseTouch();

            adapter.curValue = 2;
        }

        changed = true;
        ApplySetting();
    }
    public void CheckInput()
    {
        if (mode == BarInputMode.None)
        {
            if (MGUI.HasTouch)
            {
                // Touch devices get Touch, index 2, without a prompt.
                ChangeInputMode(2);
                return;
            }


            if (MGUI.UIState != GUIState.ViewBar)
                return;


            // Otherwise, only in the bar view, shows a two-button prompt that calls ChooseTouch or
            // ChooseMouse on GoBar.
            MGUI.Prompt(false, Localization.Get("str-BarInputChoseTitle"), Localization.Get("str-BarInputChoseBody"), new string[] { Localization.Get("str-Touch"), Localization.Get("str-Mouse") }, new MonoBehaviour[] { GoBar, GoBar }, new string[] { "ChooseTouch", "ChooseMouse" });
        }
    }
}
