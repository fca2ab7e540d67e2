/*
 * Shows the selected menu item's image, name and price with a placeholder detail. It falls back to
 * defaultImg and "..." when no item is bound.
 */
using System;
using UnityEngine;

[Serializable]
public class Layout_MenuItemDetail : Layout
{
	internal GO_MenuItemDetail go;

	public Texture2D defaultImg;
	public UITexture imgItem;
	public UILabel lbName;
	public UILabel lbDetail;

	public Layout_MenuItemDetail() : base() { }

	protected override void OnDoLayout()
	{
		if (go.adapter.menuItem != null)
		{
			if (go.adapter.menuItem.ImageLoaded)
			{
				Texture2D tex = new Texture2D(64, 64, MGUI.TextureFormat, false, false);
				// LoadImage replaces the initial 64x64 size with the decoded image's size, and a
				// failed decode shows defaultImg.
				imgItem.mainTexture = tex.LoadImage(go.adapter.menuItem.ImageData) ? tex : defaultImg;
			}
			else
			{
				imgItem.mainTexture = defaultImg;
			}

			lbName.text = go.adapter.menuItem.Name;
			lbName.text += "\n [999999][sub]" + (string)go.adapter.menuItem.Price;
			lbDetail.text = "...";
		}
		else
		{
			imgItem.mainTexture = defaultImg;
			lbName.text = lbDetail.text = "...";
		}
	}
}
