/*
 * Drives the pre-battle versus screen. Static entry points send a getVSInfo or getVSInfoFTE
 * request and record the scene name, opponent ids and FTE flag in statics. OnNetEvent then pushes
 * this state with the server reply, and OnEnter stores that reply in DataStoreVersus, loads the
 * scene and fills the self and enemy panels for whichever of the player, normalBoss or npcBoss
 * keys is present. The battle button checks items or battle points, possibly through a prompt, and
 * then runs a short coroutine that starts the matching battle in GameStateBattle.
 */
using System.Collections;
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.Scene;
using ZENLANIX.State;
using ZENLANIX.Net;

public class GameStateVersus : GameState
{
	public const string StateName = "Versus";
	public const string DataStoreVersus = "DataStoreVersus";
	public const string CorutineTag = "versus";
	BattleVersusController vc_;
	UIAnimation anim_;
	/// <summary>
	/// These are static because the static entry points set them before any state instance enters,
	/// and OnClickBattle and OnEnterBattle read them later.
	/// </summary>
	static bool bFTE_ = false;
	static string opponentPlayerID_;
	static string bigArenaID_;
	static string childArenaID_;
	
	/// <summary>
	/// OnEnter loads this scene and OnLeave unloads it, so it must not change while the state is
	/// active.
	/// </summary>
	public static string battleSceneName = "Battle_darkforest";
	public override string id { get { return StateName; } }

	public GameStateVersus()
	{

	}

	/// <summary>
	/// The store is created once here; each OnEnter overwrites its root.
	/// </summary>
	public override void Initialize()
	{
		CreateDataStoreJson(DataStoreVersus);
	}

	public static void BattleVersusPVE(int battleID, bool levelBoss = false)
	{
		// In offline FTE no request is sent; FTE messages are emitted locally instead, and
		// levelBoss has no effect.
		if (GameStateFTE.IsOfflineFte == true)
		{
			GameStateFTE.EmitFTEMsgs(1, 105);
			bFTE_ = false;
			battleSceneName = "Battle_darkforest";
		}
		else
		{
			// The reply to this request arrives through OnNetEvent, which pushes the state.
			FTEMessageRecord.SetFTEStep(1, 105);
			Request r = GetRequest("getVSInfo");
			r.AddData("battleId", battleID);
			SendRequest(r);
			bFTE_ = false;
			// Level bosses use the plain scene and other PVE battles use the dark forest.
			if(levelBoss == true)
			{
				battleSceneName = "Battle_plain";
			}
			else
			{
				battleSceneName = "Battle_darkforest";
			}
		}
	}

	public static void BattleVersusPVP(string opponentPlayerID, string bigArenaID, string childArenaID)
	{
		Request r = GetRequest("getVSInfo");
		r.AddData("player", opponentPlayerID);
		r.AddData("bigArena", bigArenaID);
		r.AddData("childArena", childArenaID);
		SendRequest(r);
		// The ids are kept so OnEnterBattle can pass them to BattlePVP.
		opponentPlayerID_ = opponentPlayerID;
		bigArenaID_ = bigArenaID;
		childArenaID_ = childArenaID;
		bFTE_ = false;
		battleSceneName = "Battle_ruins";
	}

	/// <summary>
	/// battleSceneName is not set here, so the last value set by another entry point is used.
	/// </summary>
	public static void BattleVersusGuildMember(string opponentPlayerID)
    {
        Request r = GetRequest("getVSInfo");
        r.AddData("playerGuild", opponentPlayerID);
        SendRequest(r);
        opponentPlayerID_ = opponentPlayerID;
        // Arena ids are cleared so ids from an earlier PVP call are not carried over.
        bigArenaID_ = string.Empty;
        childArenaID_ = string.Empty;
        bFTE_ = false;
    }

	public static void BattleFTE()
	{
		Request r = GetRequest("getVSInfoFTE");
		SendRequest(r);
		// This flag makes the battle button skip the item and BP checks and start BattleFTE.
		bFTE_ = true;
	}

	protected override void OnEnter(object data)
	{
		// An empty path replaces the whole store root, which is why later reads use
		// GetValue(string.Empty).
		GetDataStore(DataStoreVersus).SetValue(string.Empty , data);
		// The scene loads in a coroutine while the screen below is built.
		Coroutines.Run(LoadScene(battleSceneName, OnSceneStart));

		UIScreen ui = CreateScreen(CorutineTag);
		PushScreen(ui);

		UINode selfName = ui.GetUINode("ID_Name_Self");
		UINode selfHP = ui.GetUINode("ID_HP_Progress_Self");
		UINode selfHPNum = ui.GetUINode("ID_HP_Self");
		UINode selfRank = ui.GetUINode("ID_Rank_Self");

		UINode enemyName = ui.GetUINode("ID_Name_Enemy");
		UINode enemyHP = ui.GetUINode("ID_HP_Progress_Enemy");
		UINode enemyHPNum = ui.GetUINode("ID_HP_Enemy");
		UINode enemyRank = ui.GetUINode("ID_Rank_Enemy");

		UINode levelPanel = ui.GetUINode("ID_LevelPanel");
		UINode bossLevel = ui.GetUINode("ID_BossLevel");
		UINode countDown = ui.GetUINode("ID_CountDown");
		UINode countDownTime = ui.GetUINode("ID_Time");
		UINode EnemyFigure = ui.GetUINode("ID_EnemyFigure");

		JObject d = data as JObject;
		// The self panel starts with a full bar, and the rank text is the lowercased deckRank
		// passed to the referenced node.
		if(d.Property("self") != null)
		{
			JObject self = d["self"] as JObject;
			JObject selfHero = d.SelectToken("self.hero") as JObject;

			selfName.SetData(PlayerInfoUtil.name);
			selfHP.SetData(1f);
			selfHPNum.SetData(selfHero.Value<int>("HP"));
			(selfRank as UIReference).refObject.SetData(self.Value<string>("deckRank").ToLower());  
		}

		// Enemy kinds are checked in the order player, normalBoss, npcBoss, and only the first one
		// present is shown.
		if(d.Property("player") != null)
		{
			UIDataLinkFigure.Link(EnemyFigure,DataStoreVersus,"player.hero");
			JObject enemy = d["player"] as JObject;
			JObject enemyHero = d.SelectToken("player.hero") as JObject;
			
			// A player enemy is named from its hero's card id and starts with a full bar.
			enemyName.SetData(StringUtil.GetString("card.name." + enemyHero["id"].ToString()));
			enemyHP.SetData(1f);
			enemyHPNum.SetData(enemyHero.Value<int>("HP"));
			enemyRank.gameObject.SetActive(true);
			(enemyRank as UIReference).refObject.SetData(enemy.Value<string>("deckRank").ToLower());
			levelPanel.gameObject.SetActive(false);
			countDown.gameObject.SetActive(false);
		}
		else if(d.Property("normalBoss") != null)
		{
			UIDataLinkFigure.Link(EnemyFigure,DataStoreVersus,"normalBoss.hero");
			JObject enemy = d["normalBoss"] as JObject;
			JObject enemyHero = d.SelectToken("normalBoss.hero") as JObject;
			
			enemyName.SetData(StringUtil.GetString("boss.name." + enemy["bossId"]));
			// Boss bars show the fraction left, so HP 300 of maxHP 1200 gives 0.25.
			enemyHP.SetData(enemyHero.Value<float>("HP") / enemyHero.Value<float>("maxHP"));
			enemyHPNum.SetData(enemyHero.Value<int>("HP"));
			enemyRank.gameObject.SetActive(false);
			levelPanel.gameObject.SetActive(true);
			bossLevel.SetData(enemy["level"]);
			// The countdown is shown only when downCountInt is above zero, while its label text
			// comes from downCount.
			int downCountInt = enemy.Value<int>("downCountInt");
			countDown.gameObject.SetActive(downCountInt > 0);
			countDownTime.SetData(enemy["downCount"]);
		}
		else if(d.Property("npcBoss") != null)
		{
			UIDataLinkFigure.Link(EnemyFigure,DataStoreVersus,"npcBoss.hero");
			JObject enemy = d["npcBoss"] as JObject;
			JObject enemyHero = d.SelectToken("npcBoss.hero") as JObject;
			enemyName.SetData(StringUtil.GetString("card.name." + enemyHero["id"]));
			enemyHP.SetData(enemyHero.Value<float>("HP") / enemyHero.Value<float>("maxHP"));
			enemyHPNum.SetData(enemyHero.Value<int>("HP"));
			enemyRank.gameObject.SetActive(true);
			(enemyRank as UIReference).refObject.SetData(enemy.Value<string>("deckRank").ToLower());
			levelPanel.gameObject.SetActive(false);
			countDown.gameObject.SetActive(false);
		}

		SetMenuAndBackground();
	}

	protected override void OnLeave()
	{
		UnloadScene(battleSceneName);
		PopScreen();
		// Stopping the tagged coroutines cancels a pending PlayBattleAnim so no battle starts
		// after leaving.
		Coroutines.Stop(GameStateVersus.CorutineTag);
	}

	protected override void OnPaused()
	{
	}

	/// <summary>
	/// The menu is rebuilt whenever this state resumes, such as after a prompt pushed from
	/// OnClickBattle is popped.
	/// </summary>
	protected override void OnContinued(string prevID)
	{
		SetMenuAndBackground();
	}

	void SetMenuAndBackground()
	{
		GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
		menuData.AddMenuItem("battle","sidebar.boss.battle",string.Empty,OnClickBattle);
		menuData.AddMenuItem("retreat","sidebar.boss.retreat","PopState",null);
		// The battle item calls OnClickBattle, and the background state is turned off while this
		// screen shows.
		GameState.ActiveState("menu", menuData);
		GameState.DisableState("Background");
	}

	public void OnClickBattle(GameStateMenu.MenuDataItem menu)
	{
		JObject ds = GetDataStore(DataStoreVersus).GetValue(string.Empty) as JObject;
		
		if(bFTE_)
		{
			Coroutines.Run(PlayBattleAnim(),GameStateVersus.CorutineTag);
		}
		else
		{
			if(ds.Property("player") != null)
			{
                // A PVP battle needs at least one of item 3; with none, a use-item prompt appears
                // and the battle starts only if the player confirms.
                if (PropertyUtil.GetItemCount(3) > 0)
                {
                    SoundHelper.StopAMB();
                    Coroutines.Run(PlayBattleAnim(), GameStateVersus.CorutineTag);
                }
                else
                {
                    UseItemConfirmingData.ConfirmCallBack onConfirm = (ok) =>
                    {
                        if (!ok)
                            return;
                        SoundHelper.StopAMB();
                        Coroutines.Run(PlayBattleAnim(), GameStateVersus.CorutineTag);
                    };
                    UseItemConfirmingData d = new UseItemConfirmingData(3, string.Empty , 1, false, onConfirm, UseItemConfirmingData.UserItemType.NormalType);
                    GameState.PushState("UserItemPrompt", d);
                }
			}
			else if(ds.Property("normalBoss") != null || ds.Property("npcBoss") != null)
			{
                // Boss battles need enough battle points, as computed by CheckBP.
                if(CheckBP() == true)
                {
                    Coroutines.Run(PlayBattleAnim(), GameStateVersus.CorutineTag);
                }
                else
                {
                    // When the deck cost is above the player's maximum BP, only a tip is shown and
                    // the battle does not start.
                    if (PlayerInfoUtil.maxBP < PlayerInfoUtil.totalCost)
                    {
                        string tip = StringUtil.GetString("deck.saveTip.exceed");
                        ConfirmDialogeData d = new ConfirmDialogeData(tip, "Tip", ConfirmDialogeData.ButtonFlag.OK, (yes) =>
                        {
                            return;
                        });
                        GameState.PushState("confirmDialoge", d);
                        return;
                    }

                    UseItemConfirmingData.ConfirmCallBack onConfirm = (yes) =>
                    {
                        if (!yes)
                            return;

                        Coroutines.Run(PlayBattleAnim(),GameStateVersus.CorutineTag);
                    };
                    // With too little BP, this prompt for item 1 starts the battle only if the
                    // player confirms.
                    var itemData = new UseItemConfirmingData(1, string.Empty , 1, true, onConfirm, UseItemConfirmingData.UserItemType.NormalType);
                    GameState.PushState("UserItemPrompt", itemData);
                }
			}
		}
	}

    /// <summary>
    /// Required BP is the deck cost, capped by costLimit when the limit is positive: limit 20 with
    /// cost 35 needs 20 BP, and limit 0 needs all 35.
    /// </summary>
    bool CheckBP()
    {
        JObject ds = GetDataStore(DataStoreVersus).GetValue(string.Empty) as JObject;
        int pointLimit = ds.Value<int>("costLimit");
        if (pointLimit > 0)
        {
            return PlayerInfoUtil.curRealTimeBP >= Mathf.Min(pointLimit, PlayerInfoUtil.totalCost);
        }
        else
        {
            return PlayerInfoUtil.curRealTimeBP >= PlayerInfoUtil.totalCost;
        }
    }

	/// <summary>
	/// FTE is checked first, then normalBoss, npcBoss and player; a battleId that does not parse
	/// becomes 0.
	/// </summary>
	void OnEnterBattle()
	{
		if(bFTE_)
		{
			GameStateBattle.BattleFTE();
		}
		else
		{
			JObject ds = GetDataStore(DataStoreVersus).GetValue(string.Empty) as JObject;
			
			if(ds.Property("normalBoss") != null)
			{
				JObject normalBoss = ds["normalBoss"] as JObject;
				GameStateBattle.BattlePVE(Util.ParseInt(normalBoss["battleId"], 0));
			}
			else if(ds.Property("npcBoss") != null)
			{
				JObject npcBoss = ds["npcBoss"] as JObject;
				GameStateBattle.BattlePVE(Util.ParseInt(npcBoss["battleId"], 0));
			}
			else if(ds.Property("player") != null)
			{
				GameStateBattle.BattlePVP(opponentPlayerID_,bigArenaID_,childArenaID_);
			}
		}
	}

	/// <summary>
	/// Both replies push this state with the reply as OnEnter data; other ids are left to other
	/// states.
	/// </summary>
	public override bool OnNetEvent(string id, JToken data)
	{
		switch (id)
		{
		case "getVSInfo":
		case "getVSInfoFTE":
			PushState(StateName, data);
			return true;
		}
		return false;
	}

	void OnSceneStart(SceneController scene)
	{
		ZENLANIX.Debug.Log("Loading versus scene ok");
	}
	
	/// <summary>
	/// The button sound plays, then one frame passes before the battle starts.
	/// </summary>
	IEnumerator PlayBattleAnim()
	{
		SoundHelper.PlaySFX("UI/Battle/Button");
		yield return null;
		OnEnterBattle();
	}
}
