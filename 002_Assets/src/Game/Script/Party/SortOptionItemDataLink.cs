/*
 * Renders one sort choice in a list and emits that choice when it is clicked. The static
 * GetSortOptions supplies the fixed set of choices, and ReSort applies the held choice to a card
 * list through DeckProxy. Each item reads its SortOptionItem from its store path whenever the data
 * changes, and it keeps that item in data for ReSort.
 */
using System;
using System.Collections.Generic;
using FC.DS;
using ZENLANIX.UI;
using Object = UnityEngine.Object;

public class SortOptionItemDataLink : UIDataLink
{
	public const string Event_ItemClick = "Event_ItemClick";
	
	public const string DataStore_SortOptions = "DataStore_SortOptions";
	
	private static List<SortOptionItem> options;
	public SortOptionItem data;
	/// <summary>
	/// Raises the data changed event.
	/// </summary>
	/// <param name="ds">Ds.</param>
	public  override void OnDataChanged (DataStore ds)
	{
		UINode node = GetComponent <UINode>();
		if (node == null)
		{
			return;
		}
		
		UILabel sortOptionName = node.GetUINode("tip") as UILabel;
		UINode desc = node.GetUINode("desc");
		UINode asc = node.GetUINode("asc");
		
		UINode click = node.GetUINode("sortOptionItem");
		
		if (ds != null)
		{
			data = ds.GetValue(dataPath) as SortOptionItem;
			sortOptionName.SetData(data.context);
			// The date and clan choices show neither direction arrow. Every other choice shows the
			// descending arrow when isDesc is set and the ascending arrow otherwise.
			if (data.prop == "timestamp" || data.prop =="clan_")
			{
				desc.gameObject.SetActive (false);
				asc.gameObject.SetActive (false);
			}
			else
			{
				desc.gameObject.SetActive(data.isDesc);
				asc.gameObject.SetActive(!data.isDesc);
			}
		}
		
		// The click is wired even when ds is null, with this link as the parameter so that
		// OnClickItem can emit it.
		UIEventListener.Get(click.gameObject).onClick = OnClickItem;
		UIEventListener.Get(click.gameObject).parameter = this;
	}
	
	void OnClickItem(UnityEngine.GameObject obj)
	{
		SortOptionItemDataLink dataLink = UIEventListener.Get (obj).parameter as SortOptionItemDataLink;
		this.actions.Emit<SortOptionItemDataLink>(Event_ItemClick, dataLink);
	}
	
	/// <summary>
	/// An empty prop falls back to star order. Any exception thrown while sorting is caught and
	/// dropped, which leaves elements in whatever order the sort reached.
	/// </summary>
	public void ReSort(List<DeckItemVO> elements)
	{
		try
		{
			string type= string.IsNullOrEmpty(data.prop) ? "star": data.prop;
			bool isDesc = data.isDesc;

			DeckProxy.GetInstance().TwiceSort2(elements, type, isDesc);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Built once and cached in a static field, so the localized labels are read on the first call
	/// and every caller shares the same list. It holds nine entries: date descending, then HP, ATK,
	/// cost and star descending, then the same four ascending.
	/// </summary>
	public static List<SortOptionItem> GetSortOptions()
	{
		if(options == null)
		{
			options = new List<SortOptionItem>();
			string date = StringUtil.GetString("deck.sortby.date");
			string clan = StringUtil.GetString("deck.sortby.clan");
			string hp = StringUtil.GetString("deck.sortby.hp");
			string atk = StringUtil.GetString("deck.sortby.atk");
			string star = StringUtil.GetString("deck.sortby.star");
			string cost = StringUtil.GetString("deck.sortby.cost");
			
			options.Add(new SortOptionItem(date,"timestamp",true));
			options.Add(new SortOptionItem(hp,"HP",true));
			options.Add(new SortOptionItem(atk,"ATK",true));
			options.Add(new SortOptionItem(cost,"cost",true));
			options.Add(new SortOptionItem(star,"star",true));
			options.Add(new SortOptionItem(hp,"HP",false));
			options.Add(new SortOptionItem(atk,"ATK",false));
			options.Add(new SortOptionItem(cost,"cost",false));
			options.Add(new SortOptionItem(star,"star",false));		
		}

		return options;
	}

	public class SortOptionItem
	{
		public string context;
		public string prop;
		public bool isDesc;
		public SortOptionItem(string v_context,string v_prop,bool v_isDesc)
		{
			context = v_context;
			prop = v_prop;
			isDesc =  v_isDesc;
		}
	}
	
}
