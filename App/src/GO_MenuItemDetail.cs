/// <summary>
/// Shows and hides the menu item detail panel for the EntityMenu in entityMenu, which the adapter
/// and the transition read when binding and animating. Its content and transition objects are
/// deactivated at init and again once hiding finishes. The panel stays transparent until
/// OnTurnVisible sets alpha to 1.
/// </summary>
public class GO_MenuItemDetail : StaticGraphicalObject<GO_MenuItemDetail>
{
	public Adapter_MenuItemDetail adapter;
	public Layout_MenuItemDetail layout;
	public Trans_MenuItemDetail trans;

	public EntityMenu entityMenu;

	protected override void OnInit()
	{
		Adapter = adapter;
		adapter.GO = adapter.go = this;
		this.Layout = layout;
		layout.GO = layout.go = this;
		this.Trans = this.trans = trans;
		trans.GO = trans.go = this;

		Rect.alpha = 0;
		Trans.GrTransObj.SetActive(false);
		ContentGr.SetActive(false);
	}

	protected override void OnShow()
	{
		MGUI.UIState = GUIState.ViewMenuItemDetail;
		ContentGr.SetActive(true);
		Rect.alpha = 0;

		Trans.FindTargetTransform();
	}
	protected override void OnHide()
	{
		MGUI.InTransition = false;

		Rect.alpha = 0;
	}
	protected override void OnDoneWaitTransition()
	{
		if (vState == ViewState.Hidden)
		{
			Trans.GrTransObj.SetActive(false);
			ContentGr.SetActive(false);
		}
	}
	protected override void OnTurnVisible()
	{
		Rect.alpha = 1;
	}
}
