/*
 * Shows one dot per page in a horizontal row and highlights the current one. Setting Count
 * creates, shows or hides dots, and setting Cur tweens the old dot out and the new one in. Both
 * setters lay the dots out through ReArrange.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PageIndicator : MonoBehaviour
{
	public UIPlayTween twPlayA;
	public UIPlayTween twPlayB;
	public GameObject dotPrefab;
	public List<UI2DSprite> dots = new List<UI2DSprite>();
	private int pCount;
	private int pCur;
	public int distance = 16;

	public int Count
	{
		get { return pCount; }
		set
		{
			pCount = value;

			int max = pCount > dots.Count ? pCount : dots.Count;

			for (int i = 0; i < max; i++)
			{
				if (i <= dots.Count && i >= value) dots[i].gameObject.SetActive(false);
				else if (i >= dots.Count && i < value)
				{
					// New dots are created from the prefab, tinted gray 0.45 and sized 10 by 10.
					UI2DSprite newdot = NGUITools.AddChild(this.gameObject, dotPrefab.gameObject).GetComponent<UI2DSprite>();
					newdot.color = MC.Gray(0.45f);
					newdot.width = newdot.height = 10;
					dots.Add(newdot);
				}
				else if (i < dots.Count && i < value) dots[i].gameObject.SetActive(true);
			}
			ReArrange();
		}
	}

	public int Cur
	{
		get { return pCur; }
		set
		{
			if (dots.Count <= 0) return;

			// Tween A plays in reverse on the previous dot before pCur changes; tween B then plays
			// forward on the new one.
			twPlayA.tweenTarget = dots[pCur].gameObject;
			twPlayA.Play(false);
			pCur = value;
			ReArrange();
			twPlayB.tweenTarget = dots[pCur].gameObject;
			twPlayB.Play(true);
		}
	}

	private void ReArrange()
	{
		// With Count 4 and distance 16, floor(-2) is -2, so the first dot sits at -32 + 8 = -24
		// and the others at -8, 8 and 24.
		int startPos = Mathf.FloorToInt(Count * -0.5f) * distance + Mathf.RoundToInt(distance * 0.5f);
		for (int i = 0; i < Count; i++)
		{
			MT.VecPos(dots[i].transform, 1, startPos);
			startPos += distance;
		}

		//hide when there is at most one dot
		this.transform.localScale = Count > 1 ? new Vector3(1, 1, 1) : Vector3.zero;
	}
}
