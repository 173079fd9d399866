/*
 * Holds a deck as three columns of slot data, plus a flat list of the slots' card data.
 * `AddColumnItem` places each new slot in the first column with room and clears its card when a
 * locked squad was seen during the search. The flat list can be rebuilt from the columns with
 * `UpdateItemList`. The columns can also be queried by squad, counted for special ones, checked
 * for a leader, or serialized to a comma-joined string.
 */
using System;
using System.Collections.Generic;
using ZENLANIX;
using FC.DS;
using UnityEngine;

public class DeckTableData {
	public List<DeckColumnData> tableData;
	public List<DeckItemVO> itemVoList;
	
	public DeckTableData()
	{
		tableData = new List<DeckColumnData>();
		itemVoList = new List<DeckItemVO>();
		// The table always starts with exactly three empty columns.
		for (int i = 0, cnt = 3; i < cnt; ++i) {
			DeckColumnData column = new DeckColumnData();
			tableData.Add(column);
		}
	}
	
	public void AddColumnItem(DeckColumnItemData itemData)
	{
		bool locked = false;
		DeckColumnData availColumn = GetAvailColumn(ref locked);
		if (availColumn != null) {
			// The slot is still added, but without a card.
			if (locked) {
				itemData.cardData = null;
			}
			availColumn.itemDatas.Add(itemData);
		}
		// The card data is appended even when no column had room, and it is null if the slot was
		// cleared as locked.
		itemVoList.Add(itemData.cardData);
	}
	
	private DeckColumnData GetAvailColumn(ref bool locked)
	{
		int columnIndex = -1;
		foreach (DeckColumnData column in tableData) {
			columnIndex ++;
			// `locked` stays true once any column scanned so far reports a locked squad, including
			// full columns passed over before the chosen one.
			if (DeckProxy.GetInstance().IsSquadLocked(columnIndex)) {
				locked = true;
			}
			if (column.HaveEmptySpace()) {
				return column;
			}
		}

		return null;
	}

	public List<DeckItemVO> GetSquadDeckItemVoDatas(int squadIndex)
	{
		// Any index outside 0 to Count-1 yields null rather than throwing.
		if (squadIndex < tableData.Count && squadIndex >= 0) {
			return tableData[squadIndex].GetDeckItemVoDatas();
		}

		return null;
	}

	public int GetSpecialColumnCount()
	{
		int count = 0;
		foreach (DeckColumnData column in tableData) {
			if (column.IsSpecialColumn()) {
				count ++;
			}
		}
		return count;
	}

	public bool HaveTeamLeader()
	{
		bool result = false;
		if (tableData != null && tableData.Count > 0) {
			// Only the first slot of the first column counts as the leader.
			var column = tableData[0];
			if (column != null && 
			    column.itemDatas != null &&
			    column.itemDatas.Count > 0 &&
			    column.itemDatas[0] != null &&
			    column.itemDatas[0].cardData != null) {
				result = true;
			}
		}

		return result;
	}
	
	public string ToStr()
	{
		string dataStr = string.Empty;
		int count = tableData.Count;
		for (int i = 0; i < count; ++i) {
			dataStr += tableData[i].ToStr();
			// No comma follows the last column. With three columns that gives "a,b,c".
			if (i < (count - 1)) {
				dataStr += ",";
			}
		}
		
		return dataStr;
	}
	
	public string[] ToStrArray()
	{
		// Splits on every comma, so any comma inside a column's own string also produces extra
		// elements.
		return ToStr().Split(',');
	}
	public List<DeckItemVO> UpdateItemList()
	{
		// A new list replaces the old one, so lists returned earlier by `GetItemList` keep their
		// previous contents.
		itemVoList = new List<DeckItemVO>();
		foreach (DeckColumnData column in tableData) {
			itemVoList.AddRange(column.GetDeckItemVoDatas());
		}

		return itemVoList;
	}
	public List<DeckItemVO> GetItemList()
	{
		return itemVoList;
	}
}
