/*
 * Runs one menu tile bound to a menu record through dbRef, which can be a sellable item, a group
 * header or an empty slot. OnBindDBRef picks the case and sets the text, and it also lays out the
 * tile again when the kind changes. A call to OnLoadIMG only records a request, and LateUpdate
 * carries it out at most once per frame. Taps add the item to go_TableOrder, open weighting for
 * scalable items, or open the detail view when the tile is locked. Drag and press events go to
 * viewMenu, and LockMove is held true while a drag is in progress.
 */
using UnityEngine;
using System;
using System.Linq;

using RMS.Data;
using POS.Business;

[Serializable]
public class EntityMenu : MCEntity<MenuItem> {
	public GO_MenuItemDetail go_MenuItemDetail;
	public ViewMenu viewMenu;
	public GO_TableOrder go_TableOrder;
	public GO_Weighting go_Weighting;
	public OrderState tState;

	public UITexture img;
	public Texture defaultImg, GroupImg;
	public GameObject imgObj;
	/// <summary>
	/// Set by OnLoadIMG and cleared by LateUpdate, so several requests within one frame cause at
	/// most one texture load.
	/// </summary>
	bool loadImage;
	bool force;
	/// <summary>
	/// The texture this tile created, destroyed before a new one is made so repeated reloads do not
	/// pile up textures.
	/// </summary>
	Texture2D loadedTex;
	/// <summary>
	/// Set when representGroup changes; OnBindDBRef then calls OnResize with viewMenu.entSize and
	/// clears it.
	/// </summary>
	public bool needReSize;
	public UIFont fontBig, fontSmall;

	/// <summary>
	/// Timestamp of the image now shown. OnReSet puts it back to BeginOfTime, so the next load
	/// replaces the image whenever the record's LastImageUpdate is later.
	/// </summary>
	public DateTime imgLastUpdate = RMS.Common.GlobalSettings.BeginOfTime;

	void Start () {
		if (img == null) {
			img = imgObj.GetComponent<UITexture>();
		}
	}

	void LateUpdate () {
		if (!loadImage) {
			return;
		}
		// Cleared before any early return, so each request is handled once; a missing image needs
		// a new OnLoadIMG call to retry.
		loadImage = false;

		if (representGroup) {
			img.mainTexture = GroupImg;
		} else {
			if (dbRef == null) {
				img.mainTexture = defaultImg;
				return;
			}
			if (!dbRef.ImageLoaded) {
				img.mainTexture = defaultImg;
				return;
			}
			// Example: after a reset imgLastUpdate is BeginOfTime, so a newer record timestamp
			// builds the texture. A later non-forced request with the same timestamp leaves the
			// image as it is.
			if (force || imgLastUpdate < dbRef.LastImageUpdate) {
				if (loadedTex != null) {
					Destroy(loadedTex);
				}
				// The 64x64 size is only a start, because Texture2D.LoadImage resizes the texture
				// to the decoded image.
				var tt = new Texture2D(64, 64, MGUI.TextureFormat, false, false);
				loadedTex = tt;
				tt.LoadImage(dbRef.ImageData);
				img.mainTexture = tt;
				imgLastUpdate = dbRef.LastImageUpdate;
				// Clearing this stops OnBindDBRef from forcing another load on later binds.
				hasNotLoadIMGAfterReset = false;
				return;
			}
		}
	}

	private bool pRepresentGroup;
	/// <summary>
	/// Only an actual change sets needReSize, so rebinding the same kind of entry skips the
	/// relayout.
	/// </summary>
	public bool representGroup {
		get { return pRepresentGroup; }
		set { 
			if (pRepresentGroup != value) {
				needReSize = true;
			}
			pRepresentGroup = value; 
		}
	}

	#region Implementation of MCEntity

	/// <summary>
	/// Resetting representGroup first means moving from a group back to an item also flags a
	/// resize. The item branch runs only when MenuItem.Get finds the record's ID; otherwise the
	/// tile becomes a group header or is hidden.
	/// </summary>
	protected override void OnBindDBRef () {
		representGroup = false;

		//from group
		if (dbRef == null || MenuItem.Get(dbRef.ID) == null) {
			if (dbRef != null) {
				// Exact type match, so subclasses of MMenuItem take the hidden branch.
				if(dbRef.GetType() == typeof(MMenuItem)) {
					representGroup = true;
					MMenuItem d = (MMenuItem)dbRef;
					if (!string.IsNullOrEmpty(d.GroupName)) {
						this.gameObject.name = "_" + d.GroupName;
						this.lb.text = d.GroupName + ":";
						this.gameObject.SetActive(true);
					} else {
						// An empty group name returns before the resize step, so needReSize stays
						// set for a later bind.
						return;
					}

				} else {
					this.gameObject.name = "_NULL";
					this.gameObject.SetActive(false);
				}
			} else {
				this.gameObject.name = "_NULL";
				this.gameObject.SetActive(false);
			}
		} else {
			var s = this.gameObject.name = lb.text = dbRef.Name;
			this.gameObject.SetActive(true);
			// The second line of the label shows the short price when the tile is locked and the
			// upper-cased SKU otherwise; LockItem rebuilds the same text.
			lb.text = "[f5f5f5]" + dbRef.Name + "\n[";
			if (locked) {
				lb.text += "b0b0b0]" + MT.LbFormat("sup", dbRef.Price.ToShortString(2, true, " k", " triệu", "B", "T"));
			} else {
				lb.text += "b0b0b0]" + MT.LbFormat ("sup", dbRef.SKU.ToUpperInvariant());
			}
			// The first bind after OnReSet forces an image load, whatever the timestamps are.
			if (hasNotLoadIMGAfterReset) {
				OnLoadIMG (true);
			}
		}

		if (needReSize) {
			OnResize (viewMenu.entSize);
		}
		needReSize = false;
	}

	protected override void OnResize (Vector2 ns) {
		wg.width = (int)ns.x;
		wg.height = (int)ns.y;
		Vector2 r = new Vector2(ns.x*0.5f, ns.y*-0.5f);
		//lb
		MT.VecPos(lb.transform, 1, r.x);
		//img
		img.mainTexture = representGroup ? GroupImg : defaultImg;
		if (MGUI.dpi > 0) {
			// The image side is 0.7 of dpi: with dpi 160 and adjustment 1 it is 112 px. The
			// vertical offset is then 0.2 × 160 = 32, or 50 when dpi is unknown.
			img.width = img.height = Mathf.RoundToInt(0.7f * MGUI.dpi * MGUI.sUIRoot.pixelSizeAdjustment);
		}
		MT.VecPos(img.transform, 2, r.y + img.height / 2f - (MGUI.dpi > 0 ? 0.2f * MGUI.dpi * MGUI.sUIRoot.pixelSizeAdjustment : 50f));
		MT.VecPos(img.transform, 1, r.x);

		if (!representGroup) {
			lb.bitmapFont = fontSmall;
			lb.fontSize = fontSmall.defaultSize;
			lb.pivot = UIWidget.Pivot.Top;
			lb.width = wg.width - 20;
			// Puts the label below the image, 20% of the way into the space left under it.
			// Example: tile height 200, image center -80, height 112: the image bottom is -136,
			// leaving 64 below, so the label sits at -148.8.
			MT.VecPos (lb.transform, 2, img.transform.localPosition.y - img.height*0.5f - (wg.height - (img.transform.localPosition.y * -1 + img.height * 0.5f))*0.2f);
		} else {
			// A group header uses the big font, centered over the image.
			lb.bitmapFont = fontBig;
			lb.fontSize = fontBig.defaultSize;
			lb.pivot = UIWidget.Pivot.Center;
			lb.width = img.width - 20;
			lb.height = img.height - 20;
			MT.VecPos (lb.transform, 2, img.transform.localPosition.y);;
		}
	}

	/// <summary>
	/// Hides the tile and arms a forced image load for the next bind.
	/// </summary>
	protected override void OnReSet () {
		dbRef = null;
		lb.text = string.Empty;
		img.mainTexture = defaultImg;
		imgLastUpdate = RMS.Common.GlobalSettings.BeginOfTime;

		hasNotLoadIMGAfterReset = true;
		this.gameObject.SetActive(false);
	}

	protected override void OnLoadIMG (bool force) {
		this.force = force;
		loadImage = true;
	}

	#endregion
	/// <summary>
	/// When unlocked, scalable items need the Discount permission and go through weighting; other
	/// items are added with quantity 1. When locked, the detail view opens for this tile.
	/// </summary>
	void OnClick() {
		MGUI.UICloseKeyBoard ();
		if (!locked) {
			if (dbRef.Scalable) {
				if (!MCheck.Permission(StaffPermissions.Discount)) { return; }

				Trans_Weighting.StartVector3 = transform.position;
				// The handler is added on every tap; GO_Weighting drops its handlers once a weight
				// is picked or the screen is reset.
				GO_Weighting.OnPicked_Decimal += Weighted;
				GO_Weighting.WeightingItem = dbRef;
				GO_Weighting.Show ();
			} else {
				go_TableOrder.AddItem (dbRef, 1, img.transform.position, img.width, true);
			}
		} else {
			go_MenuItemDetail.entityMenu = this;
			GO_MenuItemDetail.Show ();
		}
	}

	/// <summary>
	/// Adds the record bound at the moment the weight is picked, using the picked decimal as the
	/// quantity.
	/// </summary>
	void Weighted (object s, OnPicked_Decimal_EventArgs a) {
		go_TableOrder.AddItem (dbRef, a.DecPicked, img.transform.position, img.width, true);
	}

	public bool locked;
	/// <summary>
	/// Records with ID 0 or no record keep their text; only the locked flag changes for them.
	/// </summary>
	public void LockItem (bool doLock) {
		locked = doLock;
		if (dbRef!=null && dbRef.ID != 0)
		{
			lb.text = "[f5f5f5]" + dbRef.Name + "\n[";
			if (locked) {
				lb.text += "b0b0b0]" + MT.LbFormat("sub", dbRef.Price.ToShortString(2, true, " k", " triệu", "B", "T"));
			} else {
				lb.text += "b0b0b0]" + MT.LbFormat("sub", dbRef.SKU.ToUpperInvariant()) + "";
			}
		}

	}

	/// <summary>
	/// Scrolling is handed to the view, and LockMove stays true until OnDragEnd or the next OnPress
	/// clears it.
	/// </summary>
	void OnDrag (Vector2 delta) {
		viewMenu.OnDraggedByEntity (delta);
		viewMenu.LockMove = true;
	}

	void OnDragEnd () {
		viewMenu.LockMove = false;
	}

	protected void OnPress (bool isPressed) {
		viewMenu.LockMove = false;
		if (!isPressed) {
			// Releasing the tile lets the view check and correct its dragged position.
			viewMenu.CheckDraggedPos ();
		}
	}
}
