/*
 * Base for a scrolling list view that lays out its Entities and OtherObjs in one column inside a
 * UIScrollView. Each MCView lifecycle override does the shared scroll, fade and animation work and
 * then calls the matching OnOn hook for the subclass. The scroll view stays hidden or transparent
 * from init and show until OnBindData activates it and OnShowData sets the panel alpha back to 1.
 * OnReArrange is where rows get their positions, and it finishes by calling ShowData.
 */
using UnityEngine;
using POS.Business;

public abstract class MCList<T, B> : MCView<T, B> where B : MCList<T, B>
{
	[HideInInspector]
	public UIScrollView			scrollView;
	[HideInInspector]
	public UIPanel				scrollViewPanel;
	[HideInInspector]
	public UIPlayAnimation		playAnim;
	public UIPlayTween			playTween;
	
	public bool					ArrangeOthersFirst = true;

	public ListDirection		Direction;
	public int					lastPosY = 0;
	protected abstract void OnOnInit();
	protected abstract void OnOnShow();
	protected abstract void OnOnHide();
	protected abstract void OnOnDoneTransition();
	protected abstract void OnOnBindData();
	protected abstract void OnOnReArrange();
	protected abstract void OnOnShowData();
	
	protected override void OnInit()
	{
		// Both components are taken from EntityParent, so that object must carry a UIScrollView
		// and a UIPanel.
		scrollView 		= EntityParent.GetComponent<UIScrollView>();
		scrollViewPanel	= EntityParent.GetComponent<UIPanel>();
		playAnim		= gameObject.GetComponent<UIPlayAnimation>();
		
		OnOnInit();

		// The subclass init runs before these lines, so the animation target and the scroll view
		// are always left inactive until data is bound or shown.
		if(playAnim){ playAnim.target.gameObject.SetActive(false); }
		scrollView.gameObject.SetActive(false);
	}
	
	protected override void OnShow()
	{
		if(playAnim != null){ playAnim.Play(true, false); }
		else if(playTween != null){ playTween.Play(true); }
		// The panel is kept fully transparent from show until OnShowData restores alpha to 1.
		scrollViewPanel.alpha = 0;
		OnOnShow();
	}
	
	protected override void OnHide()
	{
		scrollView.gameObject.SetActive(false);
		if(playAnim != null){ playAnim.Play(false, false); }
		else if(playTween != null){ playTween.Play(false); }
		OnOnHide();
	}
	
	protected override void OnDoneTransition()
	{
		OnOnDoneTransition();
	}
	
	/// <summary>
	/// The scroll position is reset on every bind, so a rebound list always starts from its origin.
	/// </summary>
	protected override void OnBindData()
	{
		scrollView.gameObject.SetActive(true);
		scrollView.ResetPosition();
		OnOnBindData();
	}
	
	/// <summary>
	/// Stacks rows by a running integer offset. Each row is passed the current lastPosY, and then
	/// its rounded height is subtracted for TopToBottom or added for BottomToTop. With
	/// top-to-bottom heights of 40 and 30, the rows get 0 and -40, and lastPosY ends at -70. Any
	/// other Direction leaves the offset unchanged, so every row gets the same value.
	/// ArrangeOthersFirst decides whether OtherObjs are stacked before or after the entities.
	/// </summary>
	protected override void OnReArrange()
	{
		lastPosY = 0;
		lastPosY = 0;
		if(ArrangeOthersFirst)
		{
			for(int i = 0; i < OtherObjs.Count; i++)
			{
				MT.VecPos(OtherObjs[i].transform, 2, lastPosY);
				if(Direction == ListDirection.TopToBottom)
				{
					lastPosY -= Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(OtherObjs[i].transform, false).size.y);
				}
				else if(Direction == ListDirection.BottomToTop)
				{
					lastPosY += Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(OtherObjs[i].transform, false).size.y);
				}
			}
		}

		for(int i = 0; i < Entities.Count; i++)
		{
			// Only entities with a bound record that are not forced inactive take up space. Every
			// other entity is deactivated and adds no height.
			if(Entities[i].forceInactive == false && Entities[i].dbRef != null)
			{
				Entities[i].gameObject.SetActive(true);
				MT.VecPos(Entities[i].transform, 2, lastPosY);
				if(Direction == ListDirection.TopToBottom)
				{
					lastPosY -= Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(Entities[i].transform, false).size.y);
				}
				else if(Direction == ListDirection.BottomToTop)
				{
					lastPosY += Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(Entities[i].transform, false).size.y);
				}
			}
			else
			{
				Entities[i].gameObject.SetActive(false);
			}
		}

		if(!ArrangeOthersFirst)
		{
			for(int i = 0; i < OtherObjs.Count; i++)
			{
				MT.VecPos(OtherObjs[i].transform, 2, lastPosY);
				if(Direction == ListDirection.TopToBottom)
				{
					lastPosY -= Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(OtherObjs[i].transform, false).size.y);
				}
				else if(Direction == ListDirection.BottomToTop)
				{
					lastPosY += Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(OtherObjs[i].transform, false).size.y);
				}
			}
		}

		OnOnReArrange();
		ShowData();
	}
	
	protected override void OnShowData()
	{
		loadingIndicator.SetActive(false);
		if(!scrollView.gameObject.activeSelf) scrollView.gameObject.SetActive(true);

		scrollViewPanel.alpha = 1;
		
		scrollView.ResetPosition();
		OnOnShowData();
	}
}
