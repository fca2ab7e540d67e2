/*
 * Builds the cell adapters for the table-group picker from the stored TableGroup records. Each
 * bind starts with an empty list and a leading cell with no group, then adds one cell per record
 * in populated order. Reset empties the list.
 */
using System;
using System.Collections.Generic;

using POS.Business;
using Shark;

[Serializable]
public class Adapter_TableGroups : Adapter
{
    internal GO_TableGroups go;
    public List<Adapter_TableGroupsCell> curChildAdapters = new List<Adapter_TableGroupsCell>();

    protected override void OnBindData()
    {
        curChildAdapters.Clear();
        // The null-group cell is the "no group" choice. It is why Trans_TableGroups sizes for
        // TableGroup.Count + 1 cells, and why GO_TableGroups highlights this cell when
        // curTableGroup is null.
        curChildAdapters.Add(new Adapter_TableGroupsCell(null));
        TableGroup[] collection;
        BusinessEntity<TableGroup, RMS.Data.TableGroupData>.Populate(out collection);
        foreach (var tableGroup in collection)
        {
            curChildAdapters.Add(new Adapter_TableGroupsCell(tableGroup));
        }
    }

    protected override void OnReSet()
    {
        curChildAdapters.Clear();
    }
}
