/*
 * Wraps menu group records and links them to menu items through each item's MenuGroupID.
 */
using System.Collections.Generic;
using Shark.Runtime;
using RMS.Data;

namespace POS.Business
{
	public class MenuGroup
        : BusinessEntity<MenuGroup, MenuGroupData>
    {
        public class Operator : SynchronizedEntityOperator<MenuGroupData>
        {
            /// <summary>
            /// Each call scans every cached menu item record, so validating all groups costs groups
            /// times items; the item records themselves are not checked for validity here.
            /// </summary>
            public override bool IsValid(MenuGroupData data)
            {
                var menuItems = Cache<ulong, MenuItemData>.Data;

                // A group is valid if it holds at least one menu item
                foreach (var mi in menuItems) if (mi.MenuGroupID == data.ID) return true;

                return false;
            }
        }

        public override string SearchableForm { get { return Name; } }

        /// <summary>
        /// Takes the item records whose MenuGroupID equals this group's cache key and keeps only
        /// those that MenuItem.Get accepts.
        /// </summary>
        public MenuItem[] Items
        {
            get
            {
                var mgis = Cache<ulong, MenuItemData>.Data;
                var resp = new List<MenuItem>();
                for (int i = 0; i < mgis.Length; i++) if (mgis[i].MenuGroupID == this.TypeScopeUniqueIdentifier)
                    {
                        var menuItem = MenuItem.Get(mgis[i].ID);
                        if (menuItem != null) resp.Add(menuItem);
                    }
                return resp.ToArray();
            }
        }

        public string Name { get { return Data?.Name ?? string.Empty ; } }
    }
}
