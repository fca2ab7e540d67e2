/*
 * Turns the setting into MGUI.ShowMenuGroupsWithMenu, true only for index 1, and marks the menu
 * view state as UnInitialized.
 */
using UnityEngine;


public class SettingExe_ShowMenuGroupsWithMenu : SettingExecutioner
{
    public ViewMenu ViewMenu;


    override protected void OnPostInit()
    {
        ChangeShowMenuGroupsWithMenu(adapter.curValue);
	}

    override protected void OnPreview()
    {
        ChangeShowMenuGroupsWithMenu(adapter.curValue);
    }

    override protected void OnRevertChanged()
    {
        if (changed)
        {
            ChangeShowMenuGroupsWithMenu(adapter.curValue);
        }
    }

    override protected void OnApply()
    {
        if (changed)
        {
            ChangeShowMenuGroupsWithMenu(adapter.curValue);
        }
    }

    override protected void OnReset()
    {
        ChangeShowMenuGroupsWithMenu(adapter.curValue);
    }







    public void ChangeShowMenuGroupsWithMenu(float appliedModeIndex)
    {
        MGUI.ShowMenuGroupsWithMenu = (appliedModeIndex == 1);

        // vState is static on this MCView type, so this affects all menu views of that type.
        MCView<POS.Business.MenuItem, ViewMenu>.vState = ViewState.UnInitialized;
    }
}
