/*
 * Sets Localization.language to the option key at the rounded setting index. It then refreshes the
 * settings layout and the top label of the menu view, if ViewM is in the state list, or else the
 * table view.
 */
using UnityEngine;

public class SettingExe_Language : SettingExecutioner
{
    public ViewMenu viewMenu;

    public ViewTable viewTable;


    override protected void OnPreInit()
    {
        for (int i = 0; i < adapter.optionnamekeys.Count; i++)
		{
            // The default becomes the last option whose key contains this substring.
            if (adapter.optionnamekeys[i].Contains("iệt"))
            {
                adapter.defaultValue = i;
            }
		}
    }

    override protected void OnPostInit()
    {
        ChangeLanguage(); 
    }

    override protected void OnPreview()
    {
        ChangeLanguage();
    }

    override protected void OnRevertChanged()
    {
        if (changed)
        {
            ChangeLanguage();
        }
    }

    override protected void OnReset()
    {
        ChangeLanguage();
    }

    private void ChangeLanguage()
    {
        Localization.language = adapter.optionnamekeys[Mathf.RoundToInt(adapter.curValue)];

        goAppSetting.layoutL.UpdateVisual(); 

        bool isM = false;

        lock (MGUI._UIStatesList)
        {
            isM = MGUI._UIStatesList.Contains(GUIState.ViewM);
        }

        if (isM)
        {
            viewMenu.ChangeTopLabel();
        }
        else
        {
            viewTable.ChangeTopLabel();
        }
    }
}
