/*
 * Lays out a button's icon and label children inside wg, depending on which of them exist.
 * Children are found by the names "Label", "bg", "icon", "mark" and "togIcon". For Radio and
 * Toggle types it also finds the mark and the UIToggle, subscribes to onChange, and sets the
 * visuals once to match the current value.
 */
using UnityEngine;
using RMS.Data;

public class MCButton : MContainer {
	public enum ButtType {
		Click,
		Toggle,
		Radio,
	}

	public bool iconPixelPerfect;
	public ButtType type = ButtType.Click;
	public UIButton uiButton { get { return gameObject.GetComponent<UIButton>(); } }
	/// <summary>
	/// Searches the children on every access, and returns null when there is no "Label" child.
	/// </summary>
	public UILabel label { get { if (transform.Find("Label")!=null) {  return transform.Find("Label").GetComponent<UILabel>();  } else { return null; }} }
	public UISprite icon;
	public UISprite mark;
	public UISprite iconTogg;
	public Collider collie { get { return gameObject.GetComponent<Collider>(); } }
	public UIToggle toggle;
	public UISprite bg { get { if (transform.Find("bg") != null) { return transform.Find("bg").GetComponent<UISprite>(); } else { return null; } } }

	public Color colContentOn, colContentOff;
	public string nameToggIconOn, nameToggIconOff;

	/// <summary>
	/// The three layout cases exclude each other; a button with neither icon nor label is not laid
	/// out.
	/// </summary>
	protected override void OnReArrange () {
		//labeled button got prefab icon
		if (icon == null && (transform.Find ("icon") != null)) {
			icon = transform.Find ("icon").GetComponent<UISprite> ();
		}

		//UIButs with only icon
		if (icon != null && label == null) {
			ReArrangeOnlyIcon ();
		}

		//button with only text
		if (icon == null && label != null) {
			ReArrangeOnlyLabel ();
		}

		if (icon != null && label != null) {
			ReArrangeLabelAndIcon ();
		}

		if (type == ButtType.Radio || type == ButtType.Toggle) 
		{
			if (mark == null && (transform.Find ("mark") != null)) {
				mark = transform.Find ("mark").GetComponent<UISprite> ();
			}
			if (toggle == null && (gameObject.GetComponent <UIToggle>() != null)) {
				toggle = gameObject.GetComponent <UIToggle>();
			}
			if (toggle != null) {
				// EventDelegate.Add skips a handler already in the list, so repeated
				// rearranges do not add it again.
				EventDelegate.Add (toggle.onChange, OnToggleChange);
			}
			if (iconTogg == null && (transform.Find ("togIcon") != null)) {
				iconTogg = transform.Find ("togIcon").GetComponent<UISprite> ();
			}
			
			// Called directly so the visuals match the toggle's value before any change event
			// fires.
			OnToggleChange ();
		}
	}

	/// <summary>
	/// Scales the icon to 60% of the widget's width in portrait, or of its height otherwise.
	/// Example: height 100 and a 50x40 icon give a factor of 2, so the icon becomes 60x48.
	/// </summary>
	void ReArrangeOnlyIcon () {
		float t = 1f;
		if (wgPortrait) {
			t = wg.width / (float)icon.width;
		} else {
			t = wg.height / (float)icon.height;
		}
			icon.width = Mathf.FloorToInt(icon.width * t * 0.6f);
			icon.height = Mathf.FloorToInt(icon.height * t * 0.6f);

		MT.VecPos2(icon.transform, wg.width * 0.5f, wg.height * -0.5f);
		if (iconPixelPerfect) {
			icon.MakePixelPerfect();
		}
	}

	/// <summary>
	/// The label fills 90% of the width and 80% of the height.
	/// </summary>
	void ReArrangeOnlyLabel () {
		label.width = Mathf.CeilToInt(wg.width * 0.9f);
		label.height = Mathf.CeilToInt(wg.height * 0.8f);
		MT.VecPos2(label.transform, wg.width * 0.5f, wg.height * -0.5f);
	}

	/// <summary>
	/// Works only in landscape, reserving 30% of the width for the icon. Example: a 300x80 widget
	/// gives t=90; since 90 &gt; 80, a 32-high pixel-perfect icon scales by 64/32 = 2. The label is
	/// then 240-90 = 150 wide, placed at twice the icon's x plus half its width.
	/// </summary>
	void ReArrangeLabelAndIcon () {
		if (!wgPortrait) {
			int t = Mathf.FloorToInt(wg.width*0.3f);
			float r = 1f;
			icon.MakePixelPerfect();
			if (t > wg.height) {
				r = wg.height * 0.8f/icon.height;
			} else {
				r = (t) * 0.8f/icon.width;
			}
			icon.width = Mathf.FloorToInt(icon.width * r);
			icon.height = Mathf.FloorToInt(icon.height * r);
			MT.VecPos2(icon.transform, t * 0.5f, wg.height * -0.5f);
				
			label.width = Mathf.FloorToInt(wg.width * 0.8f - t);
			label.height = Mathf.FloorToInt(wg.height * 0.8f);
			MT.VecPos2(label.transform, Mathf.CeilToInt(icon.transform.localPosition.x*2+label.width*0.5f), wg.height * -0.5f);

			if (iconPixelPerfect) {
				icon.MakePixelPerfect();
			}
		}
	}

	/// <summary>
	/// Disabling the collider stops input, and the alpha of 0.3 shows the button as greyed out.
	/// </summary>
	public void GrayOut (bool doGrayOut) {
		collie.enabled = !doGrayOut;
		if (doGrayOut) {
			wg.alpha = 0.3f;
		} else {
			wg.alpha = 1f;
		}
	}

	/// <summary>
	/// A Radio button recolors its icon and label and shows the mark when it is on. A Toggle button
	/// only swaps the sprite name of togIcon.
	/// </summary>
	void OnToggleChange () {
		if (type == ButtType.Radio) {
			if (toggle.value) {
				if (icon != null) {
					icon.color = colContentOn;
				}
				if (label != null) {
					label.color = colContentOn;
				}
				mark.gameObject.SetActive (true);
			} else {
				if (icon != null) {
					icon.color = colContentOff;
				}
				if (label != null) {
					label.color = colContentOff;
				}
				mark.gameObject.SetActive (false);
			}
		} else if (type == ButtType.Toggle) {
			if (toggle.value) {
				if (iconTogg != null) {
					iconTogg.spriteName = nameToggIconOn;
				}
			} else {
				if (iconTogg != null) {
					iconTogg.spriteName = nameToggIconOff;
				}
			}
		}
	}
}
