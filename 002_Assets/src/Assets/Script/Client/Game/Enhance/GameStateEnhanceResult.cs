/*
 * Shows the outcome of an enhancement. EnhanceResultData carries the new card, the old card and
 * the material count. Assigning resultData publishes it to DataStore_EnhanceResult, which
 * EnhanceResultDataLink binds the screen to. On entry the store is created before the data is
 * assigned, because the setter writes into it. A rating dialog opens if the new card has reached
 * its max level.
 */
using UnityEngine;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;


public class GameStateEnhanceResult : GameState 
{

	public class EnhanceResultData 
	{
		public DeckItemVO newCard;
		public DeckItemVO oldCard;

		/// <summary>
		/// Experience as a percentage of the level requirement: exp 30 of EXP 120 gives 25. The
		/// value is 0 when there is no new card or the requirement is zero.
		/// </summary>
		public int exp
		{
			get 
			{
				if (newCard != null && newCard.EXP != 0)
				{
					return newCard.exp * 100 / newCard.EXP;
				}
				return 0;
			}
		}
		
		public int selectedCardsCount;
		
		public EnhanceResultData(){}
		public EnhanceResultData(DeckItemVO newData, DeckItemVO oldData)
		{
			newCard = newData;
			oldCard = oldData;
		}
	}


	public const string DataStore_EnhanceResult = "DataStoreEnhanceResult";
	public const string StateName = "enhanceResult";

	public override string id { get { return StateName; } }
	
	EnhanceResultData resultData_;
	public EnhanceResultData resultData
	{
		get { return resultData_; }
		set
		{ 
			resultData_ = value; 
			GameState.GetDataStore(DataStore_EnhanceResult).SetValue(string.Empty, resultData_);
		}
	}

	private void RegisterDataStore()
	{
		base.CreateDataStoreClass<EnhanceResultData>(DataStore_EnhanceResult);
	}

	private void UnRegisterDataStore()
	{
		base.DeleteDataStore(DataStore_EnhanceResult);
	}
	
	public override void Initialize()
	{

	}
	
	public override void Dispose()
	{
		base.Dispose();
	}
	
	protected override void OnEnter (object data)
	{
		base.OnEnter(data);
		
		RegisterDataStore();

		UIScreen screen = CreateScreen(StateName);
		// Any other data leaves resultData unchanged and does not publish it.
		if(data is EnhanceResultData)
		{
			resultData = data as EnhanceResultData;
		}

		EnhanceResultDataLink enhanceResult = EnhanceResultDataLink.Link(screen, DataStore_EnhanceResult, "");
		
		SetMenuAndBg();
		
		PushScreen(screen, UILayer.BOTTOM);

		ShowAppIRater();
	}
	
	protected override void OnLeave ()
	{
		ClearScreens();
		
		UnRegisterDataStore();
	}
	
	public override void OnUpdate ()
	{
	}

	/// <summary>
	/// Applies the menu and background again when this state becomes active after another one.
	/// </summary>
	protected override void  OnContinued (string prevID)
	{
		SetMenuAndBg();
	}

	private void SetMenuAndBg()
	{
		GameStateMenu.MenuData data = new GameStateMenu.MenuData();
		data.AddMenuItem("back", "sidebar.common.back", "GotoEnhanceCard", null, false, false);
		data.bShowBuyGems = false;
		GameState.ActiveState("menu", data);
		GameState.ActiveState("Background", "Art/Common/background/common_bg");
	}

	public override bool OnNetEvent (string id, JToken data)
	{
		switch (id)
		{
		default:
			return false;
		}
	}

	private void ShowAppIRater()
	{
        if (resultData != null && resultData.newCard != null && resultData.newCard.level == resultData.newCard.maxLevel)
        {
            (GetState("AppIRater") as GameStateRate).OpenAppIRaterDlg();
        }
	}
}
