/*
 * Wraps printer and printing-group records from the cache. A printer lists the group and area IDs
 * it belongs to. PrintingGroup keeps a static reverse index from group ID to printer IDs, so a
 * group can find its printers without scanning them all. PrintingGroup._Initialize subscribes to
 * printer cache events and fills the index from every cached printer. After that, _EntryModified
 * adds, re-adds or removes a printer's entries as it is fetched, modified or removed. Printers
 * whose record has no group list are indexed under group 0.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Shark.Runtime;

using POS.Runtime;

using RMS.Data;
using RMS.Net;

namespace POS.Business
{
    public class Printer : BusinessEntity<Printer, PrinterData>
    {
        public override string SearchableForm
        {
                get
                {
                    return Name;
                }
        }

        public PrintingGroup[] Groups
        {
            get
            {
                // Group IDs with no cached group are dropped, so the result can be shorter than
                // GroupIDs.
                return GroupIDs.Select(i => BusinessEntity<PrintingGroup, PrintingGroupData>.Get(i)).Where(i => i != null).ToArray();
            }
        }

        public TableGroup[] Areas
        {
            get
            {
                return AreaIDs.Select(i => BusinessEntity<TableGroup, TableGroupData>.Get(i)).Where(i => i != null).ToArray();
            }
        }

        public ulong[] GroupIDs
        {
            get
            {
                // With no list, the printer reports a single group ID of 0, matching the fallback
                // _EntryModified uses when indexing it.
                var result = Data?.GroupIDs ?? new ulong[1];
                return result == null ? new ulong[1] : result;
            }
        }

        public ulong[] AreaIDs
        {
            get
            {
                // Unlike groups, areas fall back to an empty array.
                return Data?.AreaIDs == null ? new ulong[0] : Data.AreaIDs;
            }
        }

        public bool IsDefault
        {
            get
            {
                return Data?.IsDefault ?? false;
            }
        }

        public string Name
        {
            get
            {
                return Data?.Name ?? string.Empty;
            }
        }
    }

    public class PrintingGroup : BusinessEntity<PrintingGroup, PrintingGroupData>
    {
        public Printer[] Printers
        {
            get
            {
                // Looks up this group's ID in the reverse index and resolves the printer IDs
                // through the printer cache.
                return BusinessEntity<Printer, PrinterData>.Get(_Indexer.Get(ID));
            }
        }

        public override string SearchableForm
        {
            get
            {
                // Trim drops the separating space when either part is empty; for example, Name
                // "Bar" with no description gives "Bar".
                return  (Name + " " + Description).Trim();
            }
        }

        public string Name
        {
            get
            {
                return Data?.Name ?? string.Empty;
            }
        }

        public string Description
        {
            get
            {
                return Data?.Description ?? string.Empty;
            }
        }

        /// <summary>
        /// Maps group ID to printer IDs; filled by _Initialize and kept current by _EntryModified.
        /// </summary>
        static POSIndexer _Indexer = new POSIndexer();

        internal static void _Initialize()
        {
            CacheEntry<ulong, PrinterData>.EntryModified += _EntryModified;
            foreach (Printer i in BusinessEntity<Printer, PrinterData>.All)
            {
                var idxs = i.GroupIDs;
                foreach (var id in idxs)
                    _Indexer.Add(id, i.ID);
            }
        }

        static void _EntryModified(CacheEntry<ulong, PrinterData> entry, CacheEntryActions committed)
        {
            switch (committed)
            {
                case CacheEntryActions.Fetched:
                    var data = entry.Data;
                    if (data == null)
                        break;

                    var grps = data.GroupIDs == null ? new ulong[]{ 0 } : data.GroupIDs;
                    foreach (var gid in grps)
                        _Indexer.Add(gid, data.ID);
                    break;
                case CacheEntryActions.Modified:
                    // The indexer's entries for this printer's cache index are removed first, so
                    // groups the printer has left stop listing it. Its current groups are then
                    // added back.
                    _Indexer.Remove(entry.Index);

                    data = entry.Data;
                    if (data == null)
                        break;

                    grps = data.GroupIDs == null ? new ulong[] { 0 } : data.GroupIDs;
                    foreach (var gid in grps)
                        _Indexer.Add(gid, data.ID);
                    break;
                case CacheEntryActions.Removed:
                    _Indexer.Remove(entry.Index);
                    break;
            }
        }
    }
}
