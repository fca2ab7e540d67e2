/*
 * Sets every UITweener on the target objects to the animation duration chosen by the setting's
 * index. The same duration is published in TransDuration and the option array in sAppliedSpeeds
 * for static readers.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingExe_AnimSpeed: SettingExecutioner
{
    public static int appliedSpeedIndex = 0;  //default

    public static float[] sAppliedSpeeds;//registered applied values

    public float[] appliedSpeeds;

    public GameObject[] twTargets;

    public static float TransDuration = 0.3f;

    /// <summary>
    /// Filled once in OnPreInit; later calls reuse the collected tweeners.
    /// </summary>
    private List<UITweener> compsTw = new List<UITweener>();


    override protected void OnPreInit()
    {
        if (compsTw.Count == 0)
        {
            for (int i = 0; i < twTargets.Length; i++)
            {
                UITweener[] compts = twTargets[i].GetComponents<UITweener>();

                compsTw.AddRange(compts);
            }
        }
    }
    override protected void OnPostInit()
    {
        ChangeSpeed(adapter.curValue);
    }

    override protected void OnPreview()
    {
        ChangeSpeed(adapter.curValue);
    }

    override protected void OnRevertChanged()
    {
        if (changed)
        {
            ChangeSpeed(adapter.curValue);
        }
    }

    override protected void OnApply()
    {
        if (changed)
        {
            ChangeSpeed(adapter.curValue);
        }
    }

    override protected void OnReset()
    {
        ChangeSpeed(adapter.curValue);
    }








    public void ChangeSpeed(float appliedSpeedIndex)
    {
        float speed = 0.3f;
        
        // The index is rounded, so 1.4 picks appliedSpeeds[1]. An index outside the array throws
        // IndexOutOfRangeException.
        TransDuration = speed = appliedSpeeds[Mathf.RoundToInt(appliedSpeedIndex)];
        
		sAppliedSpeeds = appliedSpeeds;

        for (int i = 0; i < compsTw.Count; i++)
        {
            compsTw[i].duration = speed; 
        }
    }
}
