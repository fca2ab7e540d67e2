/*
 * When binding, copies the database menu item behind the shown menu entity into menuItem;
 * otherwise menuItem keeps its earlier value.
 */
using System;
using POS.Business;

[Serializable]
public class Adapter_MenuItemDetail : Adapter
{
	internal GO_MenuItemDetail go;

	public MenuItem menuItem;

	protected override void OnBindData()
	{
		if (go.entityMenu != null && go.entityMenu.dbRef != null)
			menuItem = go.entityMenu.dbRef;
	}
}
