/*
 * Base component for a UI element bound to one record of type T. Its public methods do the shared
 * widget, collider and label work, then call the abstract hooks a subclass implements.
 */
using System;
using UnityEngine;

[System.Serializable]
public abstract class MCEntity<T> : MonoBehaviour
{
	public T dbRef;
	public bool forceInactive;
	public Vector2 minSize;
	
	public UIWidget wg;
	public BoxCollider colli;
	public UILabel lb;
	
	public bool hasNotLoadIMGAfterReset = true;
	
	protected abstract void OnBindDBRef();
	protected abstract void OnResize(Vector2 gNewSize);
	protected abstract void OnReSet();
	protected abstract void OnLoadIMG(bool force);
	
	public void BindDBRef(T gDBRef)
	{
		dbRef = gDBRef;
		OnBindDBRef();
	}
	
	public void ReSize(Vector2 newSize)
	{
		// The subclass resizes the widget first, so the collider is then refit to the new bounds.
		OnResize(newSize);
		NGUITools.UpdateWidgetCollider(colli, true);
	}
	
	public void ReSet()
	{
		// Clears the record and the label before OnReSet, so the subclass hook always sees an
		// unbound, empty entity.
		dbRef = default(T);
		lb.text = string.Empty;
		OnReSet();
	}
	
	public void LoadIMG(bool force)
	{
		OnLoadIMG(force);
	}
}
