/*
 * Maps setting index 0, 1 or 2 to swipe thresholds in centimetres; a higher index lowers both
 * minimum distance and velocity. Other values leave the recognizer unchanged.
 */
using UnityEngine;

public class SettingExe_SwipeSensitive : SettingExecutioner
{
    public SwipeRecognizer swipeRecognizer;


    override protected void OnPostInit()
    {
        ChangeMinSwipe(adapter.curValue);
	}

    override protected void OnPreview()
    {
        ChangeMinSwipe(adapter.curValue);
    }

    override protected void OnRevertChanged()
    {
        if (changed)
        {
            ChangeMinSwipe(adapter.curValue);
        }
    }



    override protected void OnApply()
    {
        if (changed)
        {
            ChangeMinSwipe(adapter.curValue);
        }
    }

    override protected void OnReset()
    {
        ChangeMinSwipe(adapter.curValue);
    }



	//==========
    public void ChangeMinSwipe(float swipeValueIndex)
    {
		// Example: index 2 needs 1 cm at velocity 2, while index 0 needs 5 cm at velocity 10.
		if (swipeValueIndex == 2)
		{
			swipeRecognizer.DistanceUnit = DistanceUnit.Centimeters;
			swipeRecognizer.MinDistance = 1;
			swipeRecognizer.MinVelocity = 2;
		}
		else if (swipeValueIndex == 1)
		{
			swipeRecognizer.DistanceUnit = DistanceUnit.Centimeters;
			swipeRecognizer.MinDistance = 2;
			swipeRecognizer.MinVelocity = 5;
		}
		else if (swipeValueIndex == 0)
		{
			swipeRecognizer.DistanceUnit = DistanceUnit.Centimeters;
			swipeRecognizer.MinDistance = 5;
			swipeRecognizer.MinVelocity = 10;
		}
    }
}
