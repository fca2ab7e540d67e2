/*
 * Sends a key's press to the shared KBInput, with the string value for letter keys, the int value
 * for number keys and no value otherwise. While a key is held, the press repeats: first after half
 * a second, then at intervals that start at a tenth of a second.
 */
using UnityEngine;

public class KBKey : MonoBehaviour 
{
	public UILabel label;
	public KBInput kbInput;

	public KeyType type;
	public string valueStr;
	public int valueInt;

	void OnClick()
	{
		if(type == KeyType.Alphabet)
			kbInput.KeyInput(type, valueStr);
		else if(type == KeyType.Number)
			kbInput.KeyInput(type, valueInt);
		else
			kbInput.KeyInput(type);
	}

	bool upper = true;
	public void ChangeCase()
	{
		if(type != KeyType.Alphabet)
			return;

		if(label == null)
			Debug.Log("MISSING LABEL " + gameObject.name);
		upper = !upper;
		if(upper)
			label.text = valueStr = label.text.ToUpperInvariant();
		else
			label.text = valueStr = label.text.ToLowerInvariant();
	}
	void OnPress(bool isDown)
	{
		pressDown = isDown;
		if(pressDown)
			nextPressTrigger = RealTime.time + 0.5f;
		else
			nextPressTrigger = pressTriggerSpeed = 0;
	}
	bool pressDown = false;
	float nextPressTrigger = 0;
	float pressTriggerSpeed = 0;
	void Update()
	{
		if(!pressDown)
			return;

		if(RealTime.time < nextPressTrigger)
			return;

		// For backspace, pressTriggerSpeed drops by each frame's delta time on every repeat, so
		// the interval shrinks below 0.1 s while the key stays down; OnPress resets it to zero on
		// release.
		nextPressTrigger = RealTime.time + 0.1f + pressTriggerSpeed;
		if(type == KeyType.BackSpace)
			pressTriggerSpeed -= Time.deltaTime;
		OnClick();
	}
}
