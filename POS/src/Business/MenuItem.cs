/*
 * Wraps menu item records and manages their images, which a named service loads into the state
 * cache under a key built from the item ID. Each time a cached menu item record is updated, its
 * image is reloaded in the background. ImageUpdated is raised after every successful load, whether
 * it came from an update, LoadImage or LoadImageASync. Price, group and printing group are
 * resolved from the record's fields through the configuration and the other entity types.
 */
using System;
using Shark;
using Shark.Runtime;
using RMS.Common;
using POS.Net;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;

namespace POS.Business
{
    public class MenuItem
        : BusinessEntity<MenuItem, MenuItemData>
    {
        public static event Action ImageUpdated;

        static MenuItem()
        {
            // The static constructor runs on first use of MenuItem, so updates are not watched
            // before the type is first used.
            CacheEntry<ulong, MenuItemData>.EntryModified += _EntryModified;
        }

        private static void _EntryModified(CacheEntry<ulong, MenuItemData> entry, CacheEntryActions committed)
        {
            // Only updates trigger a reload, and other cache actions are ignored. The event that
            // follows does not say which item changed.
            if (committed == CacheEntryActions.Update)
            {
                // reload image
                Shark.Services.ProcessASync<MenuItemData, bool>("POS.Menu.Image.Load_5_0_1000",
                    entry.Data,
                    false,
                    (result, state) => { if (result) ImageUpdated?.Invoke(); },
                    null
                    );
            }
        }

        public override string SearchableForm { get { return (SKU + " " + Name).Trim(); } }

        //Properties
        public string Name { get { return Data?.Name ?? string.Empty; } }
        public string SKU { get { return Data?.SKU ?? string.Empty; } }
        public bool Scalable { get { return Data?.Scalable ?? false; } }
        public Price Price { get { return (Data?.Price ?? new Price()) ^ Configuration.DefaultCurrency; } }
        public MenuGroup Group { get { return MenuGroup.Get(Data?.MenuGroupID ?? 0); } }
        public PrintingGroup PrintingGroup { get { return PrintingGroup.Get(Data?.PrintingGroupID ?? 0); } }

        /// <summary>
        /// This key must match the one used by ImageLoaded and LastImageUpdate; null means no image
        /// is stored.
        /// </summary>
        public byte[] ImageData { get { return RMSStateCache<byte[]>.Retrive("menu-item:image:" + this.ID, null); } }
        public bool LoadImage()
        {
            // Loads synchronously and raises ImageUpdated only when the service reports success.
            if (Shark.Services.Process<MenuItemData, bool>("POS.Menu.Image.Load_5_0_1000", this.Data, false))
            {
                ImageUpdated?.Invoke();
                return true;
            }
            else return false;
        }
        public void LoadImageASync(AsyncOperationCallback<bool> callback = null, object state = null)
        {
            Shark.Services.ProcessASync<MenuItemData, bool>("POS.Menu.Image.Load_5_0_1000",
                this.Data,
                false,
                (result, o) =>
                {
                    if (result) ImageUpdated?.Invoke();
                    // The caller's own state is passed on, not the null state sent to the service.
                    callback?.Invoke(result, state);
                },
                null
                );
        }

        public bool ImageLoaded { get { return RMSStateCache<byte[]>.HasEntry("menu-item:image:" + this.ID); } }
        public DateTime LastImageUpdate { get { return RMSStateCache<byte[]>.GetLastModifiedUtc("menu-item:image:" + this.ID, GlobalSettings.BeginOfTime); } }
        /// <summary>
        /// Reads a separate DateTime entry under a key without an item ID, not the per-item image
        /// timestamps.
        /// </summary>
        public static System.DateTime LastestImageUpdate { get { return RMSStateCache<DateTime>.Retrive("menu-item:image", GlobalSettings.BeginOfTime); } }
        
        public OrderingItem ToOrderingItem(AppliedFee extraFee, AppliedFee discount, decimal scale, string note)
        {
            var staff = Staff.Current;
            return OrderingItem.Create(this.Data, extraFee, discount, scale, note);
        }
    }
}
