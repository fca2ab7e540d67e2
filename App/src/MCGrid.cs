/*
 * Arranges the direct child containers in name order, either in a row or in a column. It can
 * stretch them along that axis to fill the widget, and across it to match the widget. Each child
 * is then rearranged, and the parent gets a ResetPosition message. The Both type stretches and
 * positions nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class MCGrid : MContainer {
	public enum GridType {
		Horizontal,
		Vertical,
		Both,
	}
	public GridType type = GridType.Horizontal;

	public bool stretchH = true;
	public bool stretchV = true;

	public Vector2 pad;
	List<MContainer> cells = new List<MContainer>();

	protected override void OnReArrange () {
		cells.Clear();
		// Unity includes the component on this object too, so a length of 1 or less means there
		// are no child containers. The parent check below drops grandchildren.
		MContainer[] cl = transform.GetComponentsInChildren<MContainer>(false);
		if (cl == null || cl.Length <= 1) {
			return;
		}

		for (int i = 0; i < cl.Length; i++) {
			if (cl[i].transform.parent == transform && 
				!cells.Contains(cl[i])) {
				cells.Add(cl[i]);
			}
		}

		// string.Compare ordering, so names like "10" come before "2".
		cells.Sort(SortByName);
		float sdH = 0f;
		float sdV = 0f;
		
		float pdH = 0f;
		float pdV = 0f;

		if (stretchH && type == GridType.Horizontal) {
			for (int i = 0; i < cells.Count; i++) {
				pdH += cells[i].wg.width;
			}
			// The scale is (available width minus padding) divided by the total of cell widths.
			// For example, width 500, pad 10 and two 100-wide cells give
			// (500-30)/200, 2.35.
			sdH = (wg.width - pad.x * (cells.Count + 1)) / pdH;
		} else { sdH = 1; }

		if (stretchV && type == GridType.Vertical) {
			for (int i = 0; i < cells.Count; i++) {
				pdV += cells[i].wg.height;
			}
			sdV = (wg.height - pad.y * (cells.Count + 1)) / pdV;
		} else { sdV = 1; }

			


		// Running offsets start one pad inside the top-left corner, with y growing downward as
		// negative values.
		float c = pad.x;
		float s = pad.y * -1;

		if (type == GridType.Horizontal) {
			for (int i = 0; i < cells.Count; i++) {
				cells[i].transform.localPosition = new Vector2(c, s);
				cells[i].wg.width = Mathf.FloorToInt(cells[i].wg.width*sdH);
				if (stretchV) {
					cells[i].wg.height = wg.height;
				}
				c += cells[i].wg.width + pad.x;
			}
		} else if (type == GridType.Vertical) {
			for (int i = 0; i < cells.Count; i++) {
				cells[i].transform.localPosition = new Vector2(c, s);
				cells[i].wg.height = Mathf.FloorToInt(cells[i].wg.height*sdV);
				if (stretchH) {
					cells[i].wg.width = wg.width;
				}
				s -= cells[i].wg.height + pad.y;
			}
		}
		// Children are rearranged after resizing, so their contents fit the new size.
		for (int i = 0; i < cells.Count; i++) {
			cells[i].ReArrange();
		}
		// DontRequireReceiver keeps Unity from raising an error when the parent has no
		// ResetPosition handler.
		transform.parent.SendMessage ("ResetPosition", SendMessageOptions.DontRequireReceiver);
	}

	public static int SortByName(MContainer a, MContainer b) {
		return string.Compare(a.gameObject.name, b.gameObject.name);
	}
}
