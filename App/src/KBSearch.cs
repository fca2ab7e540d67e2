/*
 * Slides the search box in or out with a tween. Show and Hide set open and start the tween.
 * DoneTransition then reads open, so it must run after one of them: when open, it points KBInput
 * at the search box and opens the keyboard; when closed, it refreshes the clear button and header
 * of the table or menu view. Start stores the instance in the static s and hands objGr to MGUI,
 * whose SearchVisible reads its position.
 */
using UnityEngine;

public class KBSearch : MonoBehaviour 
{
	public ViewTable viewTable;
	public ViewMenu viewMenu;
	public KBInput kbInput;
	public KBBox sreachBox;
	public UIWidget whl;
	public TweenPosition twPos;
	public UIPlayTween twPlay;
	public GameObject objGr;
	
	public static KBSearch s;
	void Start()
	{
		s = this;
		MGUI.ObjGrSearch = objGr;
	} 
	public bool open;
	public void Show()
	{
		kbInput.SearchIsEmpty(false);
		if(sreachBox.wg != null)
		{
			// Setting from.x and to.x to the same value makes the slide purely vertical, 120 units
			// in from the left edge. For example, a width of 1000 gives -500 + 120 = -380.
			twPos.from.x = twPos.to.x = whl.width * -0.5f + 120;
			sreachBox.wg.leftAnchor.absolute = 120;
			sreachBox.wg.rightAnchor.absolute = -95;
			sreachBox.wg.UpdateAnchors();
		}
		twPlay.Play(true);
		open = true;
	}
	public void Hide()
	{
		if(MGUI.KeyBoardVisible)
			MGUI.UICloseKeyBoard();
		sreachBox.ReSet();
		twPlay.Play(false);
		open = false;
	}
	public void DoneTransition()
	{
		if(open)
		{
			kbInput.curBox = sreachBox;
			kbInput.OpenKeyBoard();
			viewTable.buttClearSearch.SetActive(true);

			if(sreachBox.wg != null)
			{
				sreachBox.wg.leftAnchor.absolute = 120;
				sreachBox.wg.rightAnchor.absolute = -95;
				sreachBox.wg.UpdateAnchors();
			}
		}
		else
		{
			if(MGUI.UIState == GUIState.ViewT)
			{
				viewTable.buttClearSearch.SetActive(!string.IsNullOrEmpty(ViewTable.curSearch));
				// The header shows the quoted search text when a search is set. Without one, it
				// shows the current group name, or the localized "all" label when no group is
				// chosen.
				viewTable.topLabel.text = string.IsNullOrEmpty(ViewTable.curSearch) ?
					string.IsNullOrEmpty(viewTable.curRefsGroupName) ?
					Localization.Get("grTabl-bt-All") : viewTable.curRefsGroupName

						: "\"" + ViewTable.curSearch + "\"";
			}

			if(MGUI.UIState == GUIState.ViewM || MGUI.UIState == GUIState.ViewOrder)
			{
				viewMenu.buttClearSearch.SetActive(!string.IsNullOrEmpty(ViewMenu.curSearch));
				viewMenu.topLabel.text = string.IsNullOrEmpty(ViewMenu.curSearch) ?
					string.IsNullOrEmpty(ViewMenu.curRefsGroupName) ?
					Localization.Get("grMe-bt-All") : ViewMenu.curRefsGroupName

						: "\"" + ViewMenu.curSearch + "\"";
			}
		}
	}
}
