/*
 * Lays out deck columns as a list and lets the player reorder them by dragging. Each linked column
 * is kept in `mColumns`, and the list's order is the column's current slot. While one column is
 * dragged, its neighbour in the drag direction swaps slots with it once their x positions come
 * close. The neighbour tweens into the vacated slot, and dropping snaps the dragged column onto
 * its new slot. Slot positions come from the column width plus the grid's horizontal spacing read
 * in `Awake`.
 */
using System;
using System.Collections.Generic;
using ZENLANIX;
using FC.DS;
using UnityEngine;
using ZENLANIX.UI;

public class DeckTableDataLink : UIDataListLink {
	private UINode node_;

	private List<DeckColumnDataLink> mColumns = new List<DeckColumnDataLink>();

	private string parentPath;

	private DeckTableData data;
	private float tableSpace;

	public DeckTableDataLink () {}


	void Awake ()
	{
		if (node_ == null) {
			node_ = gameObject.GetComponent<UINode>();
		}
		
		if (gameObject.GetComponent<UIGrid>() != null) {
			// Without a `UIGrid` the spacing stays 0, and columns are placed edge to edge.
			tableSpace = gameObject.GetComponent<UIGrid>().spacing.x;
		}
	}

	public List<DeckColumnData> GetDeckColumnDataList()
	{
		List<DeckColumnData> datas = new List<DeckColumnData>();
		for (int i = 0, cnt = mColumns.Count; i < cnt; ++i) {
			datas.Add(mColumns[i].GetData());
		}

		return datas;
	}

    public List<DeckColumnItemDataLink> GetSlots() 
    {
        List<DeckColumnItemDataLink> items = new List<DeckColumnItemDataLink>();
        foreach (var d in mColumns) {
            items.AddRange(d.GetItems());
        }

        return items;
    }

	public void OnColumnDrag(DeckColumnDataLink column, Vector2 delta)
	{
		if (!column.isDragable) {
			return;
		}

		int from = column.currentPosition;
		int to = from + 1;
		// Only the sign of the horizontal delta matters, and exactly zero counts as moving right.
		if (delta.x < 0) {
			to = from - 1;
		}

		// A drag past either end, or onto a column that can't be dragged, does nothing.
		if (to < 0 || to >= mColumns.Count) {
			return;
		}

		DeckColumnDataLink toColumn = mColumns[to];
		if (!toColumn.isDragable) {
			return;
		}

		// The swap happens once the two x positions are within 42.5 units, which is half of 85.
		// The neighbour then tweens over 0.1 s into the dragged column's old slot. The dragged
		// column itself stays where it is.
		if (Mathf.Abs(toColumn.node_.position.x - column.node_.position.x) <= 85 / 2f) {
			SetPosition(toColumn.node_, from, 0.1f);
			toColumn.currentPosition = from;
			column.currentPosition = to;
			mColumns[from] = toColumn;
			mColumns[to] = column;
		}
	}

	public void OnColumnDrop(DeckColumnDataLink column)
	{
		int newPosition = column.currentPosition;
		// 0.01 s is under the 0.1 s threshold in `SetPosition`, so the drop snaps without a tween.
		SetPosition(column.node_, newPosition, 0.01f);
	}

	public DeckTableData GetData()
	{
		return data;
	}

	private void SetPosition(UINode trans, int index, float seconds)
	{
		float to_x = 0.0f;
		float to_y = 0.0f;
		// For example, spacing 10, width 200 and index 2 give x = 420. Y is always 0.
		to_x = index * (tableSpace + trans.size.x);
		// Durations below 0.1 s move the node directly, and longer ones tween it.
		if (seconds < 0.1f) {
			trans.position = new Vector2(to_x, to_y);
		} else {
			UITweenPosition.Begin(trans.gameObject, seconds, new Vector4(to_x, to_y, 0, 0));
		}
	}
	public override void OnDataChanged(DataStore ds)
	{
		if (ds != null) {
			// The table is read from `parentPath`, not `dataPath`, and its column list is handed
			// to the node to build the list items.
			data = ds.GetValue(parentPath) as DeckTableData;

			if (node_ == null) {
				node_ = gameObject.GetComponent<UINode>();
			}

			node_.SetData(data.tableData);
		}
	}

	public static DeckTableDataLink Link(UINode go, string dsID, string path, string parentPath)
	{
		DeckTableDataLink dataLink = go.GetComponent<DeckTableDataLink>();
		if (dataLink == null) {
			dataLink = go.gameObject.AddComponent<DeckTableDataLink>();
		}
		dataLink.dataStoreID = dsID;
		dataLink.dataPath = path;
		dataLink.parentPath = parentPath;
		// Existing handlers are cleared before syncing, so relinking an existing component doesn't
		// keep old handlers.
		dataLink.actions.Clear();
		dataLink.Sync();

		return dataLink;
	}

	public override void LinkListItem(UINode go, int index)
	{
		DeckColumnDataLink column = DeckColumnDataLink.Link(go, dataStoreID,
		                                                    dataPath+ "["+index+"].itemDatas",
		                                                    dataPath + "[" +index +"]",
		                                                    index);
		// Columns share this table's `actions`, so their events reach the same listeners.
		column.actions = actions;
		// The first three linked columns are appended. Later links replace the entry at their
		// index, and an index past the end is not stored.
		if (mColumns.Count < 3) {
			mColumns.Add(column);
		} else if (index < mColumns.Count) {
			mColumns[index] = column;
		}
	}
}
