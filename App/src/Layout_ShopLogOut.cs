/*
 * Layout for the shop logout panel; it only holds the back-reference to its GO_ShopLogOut.
 */
using System;

[Serializable]
public class Layout_ShopLogOut : Layout
{
	internal GO_ShopLogOut go;

	public Layout_ShopLogOut() : base() { }
}
