/*
 * Runs quest-exploration events as a queue of commands, one at a time, against a QuestExplore
 * context. ParseAction and the Push methods turn server JSON or plain values into CommandType
 * entries. TryRun starts a coroutine that dequeues one entry per frame through DoCached and
 * DoAction. Each handler hands work to QuestExplore and waits until ActionFinished is called, or
 * until its timer runs out, before the next entry runs. When the queue drains, the context gets
 * AllCommandFinished. The class also gates stamina, mana and confirm popups while commands are
 * pending, and shows or removes a mask screen.
 */
using UnityEngine;
using ZENLANIX;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
public class QuestEventMgr {
	public const string ET_DIALOG = "talk";
	public const string ET_CARD = "card";
	public const string ET_BOSS = "boss";
	public const string ET_NPC = "npc";
	public const string ET_DROP = "drop";
	public const string ET_DROP_ITEM = "dropitem";
	public const string ET_POINTAPPLY = "pointapply";
	public const string ET_LEVELUP = "levelup";
	public const string ET_MOVEGOLDEXP = "movegoldexp";
	public const string ET_SCENEMOVE = "scenemove";
	public const string ET_DROPRES = "dropres";

	private const float Timeout = 5f;
	private const int MAX_SCENE_MOVE_COUNT = 5;//进入游戏才移动五次
	private static QuestEventMgr mInst;
	/// <summary>
	/// True when no command is in progress, which lets DoCached dequeue the next one; DoCached sets
	/// it false and ActionFinished sets it true.
	/// </summary>
	private bool mActionFinished = true;
	/// <summary>
	/// The object every queued command runs against; handlers only act when it is a QuestExplore.
	/// </summary>
	private object mContex;
	private bool mRuning;
	/// <summary>
	/// One queued event. The path field is filled only for card events and the param fields only
	/// for gold and experience events.
	/// </summary>
	private class CommandType {
		public JToken token;
		public string tokenString;
		public string type;
		public string path;
		public object param1;
		public object param2;
		public CommandType() {
		}
	}
	private Queue<CommandType> mCommandList = new Queue<CommandType> ();
	//断点相关
	private CommandType mCurrentType;
	/// <summary>
	/// Seconds left before the current command is forced to finish; float.MaxValue means no timer
	/// is running.
	/// </summary>
	private float timeOut = float.MaxValue;
	private static ZENLANIX.UI.UIScreen MaskScreen;
	public QuestEventMgr() {
		
	}
	
	/// <summary>
	/// Created on first access and shared by every caller.
	/// </summary>
	public static QuestEventMgr Instance {
		get {
			if (mInst == null) {
				mInst = new QuestEventMgr ();
			}
			return mInst;
		}
	}

	public object contex {
		set {
			mContex = value;
		}
	}

	/// <summary>
	/// Also clears the current command, so a running NextAction loop treats the action as finished
	/// and ends once the queue is empty.
	/// </summary>
	public void ClearCommandList() {
		mContex = null;
		mCurrentType = null;
		timeOut = float.MaxValue;
		mCommandList.Clear ();
	}


	/// <summary>
	/// Does nothing unless both action and who are non-null. Drops are expanded at once into their
	/// own commands, so they come before the npc, boss and dialog entries. A dialog's nested
	/// "event" is parsed recursively with run false, so its commands queue right after the dialog.
	/// Only the outermost call starts the runner.
	/// </summary>
	public void ParseAction(JToken action, object who, bool run = true) {
		if (action == null || who == null) {
			return;
		}
		mContex = who;
		if (action != null) {
			var drop = action.SelectToken (ET_DROP);
			var dialog = action.SelectToken (ET_DIALOG);
			var npc = action.SelectToken (ET_NPC);
            var boss = action.SelectToken(ET_BOSS);
            
            if (drop != null) {
				DoAction (drop, who, ET_DROP, string.Empty);
			}
			if (npc != null) {
				CommandType npcType = new CommandType ();
				npcType.type = ET_NPC;
				npcType.token = npc;
				npcType.tokenString = npc.ToString ();
				mCommandList.Enqueue (npcType);
			}
            if (boss != null)
            {
                // Only an array of bosses is read; each element becomes its own command, kept in
                // array order.
                JArray allBoss = boss as JArray;
                if(allBoss != null)
                {
                    foreach (var single in allBoss)
                    {
                        var singleBoss = single;
                        CommandType bossType = new CommandType();
                        bossType.type = ET_BOSS;
                        bossType.token = singleBoss;
                        bossType.tokenString = singleBoss.ToString();

                        mCommandList.Enqueue(bossType);
                    }
                }
            }
			if (dialog != null) {
				CommandType dialogType = new CommandType ();
				dialogType.type = ET_DIALOG;
				dialogType.token = dialog;
				dialogType.tokenString = dialog.ToString ();
				mCommandList.Enqueue (dialogType);
				var eventData = dialog.SelectToken ("event");
				if (eventData != null) {
					ParseAction (eventData, who, false);
				}
			}
			if (run) {
				TryRun ();
			}
		}
	}

	/// <summary>
	/// Runs only when the previous action is finished. When tokenString is present it is parsed
	/// into a fresh token for the handler, falling back to the stored token if that parse returns
	/// null. Returns true when a command was started; an exception marks the action finished so the
	/// queue keeps moving.
	/// </summary>
	private bool DoCached() {
		try {
			if(mActionFinished && mCommandList.Count > 0){
				CommandType ct =mCommandList.Dequeue();
				mCurrentType = ct;
				mActionFinished = false;
				if(string.IsNullOrEmpty(ct.tokenString)) {
					DoAction(ct.token, mContex, ct.type, ct.path);
				}else {
					JToken token = ZENLANIX.JSON.ParseObject<JToken> (ct.tokenString);
					if(token != null) {
						DoAction(token, mContex, ct.type, ct.path);
					}else {
						DoAction(ct.token, mContex, ct.type, ct.path);
					}
				}

				return true;
			}
		} catch (System.Exception e) {
			ActionFinished ();
			ZENLANIX.Debug.LogError ("DoCached Exception Des is " + e.Message + " stack is " + e.StackTrace);
		}
		return false;
}

	//收到事件完成消息
	public void ActionFinished() {
		//处理上次超时 这里是为了和服务器统一 让一个动作都复穿插执行
		timeOut = float.MaxValue;
		// Clearing the current command makes HasCommand false once the queue is also empty.
		mCurrentType = null;
		mActionFinished = true;
	}

	//单独cache的自动一级属性小红点
	public void PushLevelUpCommand(JToken data) {
		CommandType commomType = new CommandType ();
		commomType.type = ET_LEVELUP;
		commomType.token = data;
		// The stored string lets DoCached parse a fresh token instead of handing the queued object
		// to the handler.
		commomType.tokenString = data.ToString ();
		mCommandList.Enqueue (commomType);
	}

	public void PushApplyPointCommand(JToken data) {
		CommandType commomType = new CommandType ();
		commomType.type = ET_POINTAPPLY;
		// No tokenString is set, so DoCached passes this token directly.
		commomType.token = data;
		mCommandList.Enqueue (commomType);
	}

	public void PushCommandMoveGoldAndExp(int exp, int gold) {
		CommandType commomType = new CommandType ();
		commomType.type = ET_MOVEGOLDEXP;
		commomType.token = null;
		// Read back from the current command by Do_MoveGoldExp.
		commomType.param1 = exp;
		commomType.param2 = gold;
		mCommandList.Enqueue (commomType);
		TryRun ();
	}

	public void PushSceneMoveCommand() {
		CommandType commomType = new CommandType ();
		commomType.type = ET_SCENEMOVE;
		commomType.token = null;
		// The same CommandType instance is enqueued MAX_SCENE_MOVE_COUNT times, so five scene
		// moves are queued.
		for (int i = 0; i < MAX_SCENE_MOVE_COUNT; i++) {
			mCommandList.Enqueue (commomType);
		}
		TryRun ();
	}

	//开始处理队列
	public void TryRun() {
		// The mRuning flag keeps a second coroutine from starting while one is already draining
		// the queue.
		if (!mRuning && mCommandList.Count > 0) {
			mRuning = true;
			Coroutines.Run(NextAction());
		}
	}

	// 处理事件
	private IEnumerator NextAction() {
		mRuning = true;
		yield return 0;
		// Loops once per frame while commands are queued or one is still in progress, which gives
		// the timeout one check per frame.
		while(mCommandList.Count > 0 || !mActionFinished) {
			if(mCurrentType == null && !mActionFinished) {
				mActionFinished = true; //不是有断点的情况 争取命令队列最佳执行效率并且和服务器完美统一
			}
			// The timeout is checked before DoCached, so an expired command is released and the
			// next one can start in the same frame.
			TestTimeOut();
			DoCached();
			yield return 0;
		}
		mRuning = false;
		var qe = mContex as QuestExplore;
		if (qe != null) {
			qe.AllCommandFinished ();
		}
		yield return 1;
	}
	/// <summary>
	/// Counts the timer down by the frame delta. For example, a 3f timer at 60 frames per second
	/// expires after about 180 frames and releases the command even if QuestExplore never reports
	/// back.
	/// </summary>
	private void TestTimeOut() {
		if (timeOut == float.MaxValue) {
			return;
		}
		timeOut -= ZENLANIX.Time.deltaTime;
		if (timeOut <= 0) {
			//断点相关
			ActionFinished(); 
		}
	}

	/// <summary>
	/// True while anything is queued or a command is running; the popup methods below use it to
	/// refuse input.
	/// </summary>
	public bool HasCommand() {
		return mCommandList.Count > 0 || mCurrentType != null;
	}
	//是否是抽卡技能中
	public bool HasCardEvent() {
		// Only queued entries are checked, not the command in progress.
		if (mCommandList.Count > 0) {
			foreach (var single in mCommandList) {
				if (single.type == ET_CARD) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Routes by command type; npc uses the same handler as boss. Every handler either passes
	/// control to QuestExplore or calls ActionFinished itself.
	/// </summary>
	private void DoAction(JToken action, object who, string type, string path) {
		switch (type) {
		case ET_DIALOG:
			{
				Do_Dialog(action, who);
				break;
			}
		case ET_CARD:
			{
				Do_DropCard (action, who, path);
				break;
			}
		case ET_BOSS:
		case ET_NPC:
			{
				Do_Boss (action, who);
				break;
			}
		case ET_POINTAPPLY:
			{
				Do_ApplyPoint (action, who);
				break;
			}
		case ET_DROP:
			{
				Do_Drop(action, who);
				break;
			}
		case ET_DROP_ITEM:
			{
				Do_DropItem(action, who);
				break;
			}
		case ET_LEVELUP:
			{
				Do_Levelup(action, who);
				break;
			}
		case ET_MOVEGOLDEXP:
			{
				Do_MoveGoldExp(action, who);
				break;
			}
		case ET_SCENEMOVE:
			{
				Do_SceneMove(action, who);
				break;
			}
		case ET_DROPRES:
			{
				Do_DropRes(action, who);
				break;
			}
		default:
			{
				Do_Default(action, who);
				break;
			}
		}
	}

	private void Do_Dialog(JToken content, object who) {
		var qe = who as QuestExplore;
		if (qe != null) {
			// The whole dialog JSON is stored in the "questdialog" data store before the dialog
			// opens by its stringId.
			ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore ("questdialog").SetValue(string.Empty, content.ToString());

			string stringId = content.Value<string>("stringId");
			qe.OpenDialog(stringId);
		} else {
			ActionFinished ();
		}
	}

	private void Do_Boss(JToken content, object who) {
		bool finish = true;
		// Without a battleId, or without a QuestExplore context, the command finishes at once.
		if (content != null && content.SelectToken("battleId") != null) {
			int battleId = content.Value<int>("battleId");
			var qe = who as QuestExplore;
			if (qe != null) {
				finish = false;
				qe.OpenBattle (battleId);
			}
		}
		if (finish) {
			ActionFinished ();
		}
	}

	private void Do_ApplyPoint(JToken content, object who) {
		var qe = who as QuestExplore;
		if (qe != null) {
			qe.ApplyPoint ();
		} else {
			ActionFinished ();
		}
	}


	private void Do_Levelup(JToken content, object who) {
		var qe = who as QuestExplore;
		if (qe != null) {
			qe.LevelUp ();
		} else {
			ActionFinished ();
		}
	}

	private void Do_MoveGoldExp(JToken action, object who) {
		var qe = who as QuestExplore;
		if (qe != null && mCurrentType != null) {
			// A 3-second limit, so the queue moves on even if the animation never reports back.
			timeOut = 3f;
			qe.MoveGoldExp ((int)mCurrentType.param1, (int)mCurrentType.param2);
		}else {
			ActionFinished ();
		}
	}

	private void Do_SceneMove(JToken action, object who) {
		// When HasNoMoveCommand returns true, this scene move is finished without moving so that
		// other commands can run.
		if(HasNoMoveCommand()) {
			ActionFinished ();
			return;
		}
		var qe = who as QuestExplore;
		if (qe != null) {
			qe.MoveScene();
		}else {
			ActionFinished ();
		}
	}

	//是否还有除SceneMove以外的命令了，需要排除已经选择的选项
	private bool HasNoMoveCommand() {
		int other = 0; //其他命令
		int scene = 0; //场景切换命令
		foreach (var single in mCommandList) {
			if(single.type != ET_SCENEMOVE) {
				other += 1;
			}else{
				scene += 1;
			}
		}
		//需要排除已经选择的选项
		if (scene < (MAX_SCENE_MOVE_COUNT - 1) && other > 0) {
			return true;
		}
		return false;
	}

	//金币和经验处理
	private void Do_DropRes(JToken action, object who) {
		var qe = who as QuestExplore;
		if (qe != null) {
			if(mCurrentType != null) {
				timeOut = 3f;
				qe.ShowRes((int)mCurrentType.param1, (int)mCurrentType.param2);
			}else {
				ActionFinished ();
			}
		}else {
			ActionFinished ();
		}
	}

	/// <summary>
	/// Expands a drop into queued commands rather than running anything itself. For example, an
	/// asset list of [item, gold 50, card] queues dropitem, then dropres with exp 0 and gold 50,
	/// then a card whose path is "events.drop.asset[2].extra".
	/// </summary>
	private void Do_Drop(JToken content, object who) {
		if (content == null || who == null) {
			return;
		}
		var temp = content.SelectToken ("asset") as JArray;
		if (temp != null) {
			int totalExp = 0;
			int totalGold = 0;
			int countIndex = 0;//相对路径使用
			bool itemQueued = false;
			CommandType dropResType = null;
			foreach (var single in temp) {
				int type = single.Value<int>("type");
				if (type == 1) {
					CommandType dropItem = new CommandType ();
					dropItem.token = content;
					dropItem.tokenString = content.ToString ();
					dropItem.type = ET_DROP_ITEM;
					// All type-1 entries share one dropitem command; Do_DropItem later collects
					// every item itself.
					if(!itemQueued) {
						mCommandList.Enqueue (dropItem);
						itemQueued = true;
					}
				}else if(type == 3) {
					// 金币或者经验
					int subType = single.Value<int>("subType");
					// subType 1 sets the experience count and subType 2 sets the gold count; each
					// matching entry assigns its own count.
					if(subType == 1) {
						totalExp = single.Value<int>("count");
					}else if(subType == 2) {
						totalGold = single.Value<int>("count");
					}
					if(totalExp > 0 || totalGold > 0) {
						// One dropres command per drop; later entries update its params in place,
						// and the queued object is that same instance.
						if(dropResType == null) {
							dropResType = new CommandType ();
							dropResType.token = content;
							dropResType.tokenString = content.ToString ();
							dropResType.type = ET_DROPRES;
							mCommandList.Enqueue (dropResType);
						}
						dropResType.param1 = totalExp;
						dropResType.param2 = totalGold;
						var qe = who as QuestExplore;
						if(qe != null) {
							qe.RestResInfo(totalExp, totalGold);
						}
					}
				}else if (type == 2) {
					CommandType dropCard = new CommandType ();
					dropCard.token = content;
					dropCard.tokenString = content.ToString ();
					dropCard.type = ET_CARD;
					// countIndex is the entry's position in the asset array, so the path points at
					// this card's extra data.
					dropCard.path = "events.drop.asset[" + countIndex.ToString() + "].extra";
					//为此次卡牌战斗获取最新的属性
					var qe = who as QuestExplore;
					if (qe != null) {
						// Copied before the card command is queued, so the card battle uses the
						// latest attributes.
						qe.CopyQuestMove ();
					}
					mCommandList.Enqueue (dropCard);
				}
				countIndex += 1;
			}
		}
	}

	private void Do_DropItem(JToken content, object who) {
		string spicalPath = "events.drop.asset[{0}]";//相对路径
		var temp = content.SelectToken ("asset") as JArray;
		if (temp != null) {
			// Up to three item paths are gathered; any slot not filled stays null. For example,
			// [card, item, item] gives "events.drop.asset[1]", "events.drop.asset[2]" and null.
			string[] animPath = new string[3];
			int index = 0;
			int countIndex = 0;
			foreach (var single in temp) {
				int type = single.Value<int>("type");
				if (type == 1) {
					if(index < 3) {
						animPath[index++] = string.Format(spicalPath, countIndex);
					}else{
						break;
					}
				}
				countIndex += 1;
			}
			if(index > 0) {
				var qe = who as QuestExplore;
				if (qe != null) {
					//断点继续战斗发过来的数据会缺
					timeOut = 1.5f;
					qe.ShowDropItems(animPath[0], animPath[1], animPath[2]);
				}
			}else {
				ActionFinished ();
			}
		}
	}

	private void Do_DropCard(JToken content, object who, string path) {
		var qe = who as QuestExplore;
		if (qe != null) {
			qe.OpenCardState (path);
		} else {
			ActionFinished ();
		}
	}

	/// <summary>
	/// Forwarded to the context when it is a QuestExplore; otherwise the card command is finished
	/// here.
	/// </summary>
	public void OnShowCardFinish() {
		var qe = mContex as QuestExplore;
		if (qe != null) {
			qe.OnShowCardFinish ();
		} else {
			ActionFinished ();
		}
	}

	private void Do_Default(JToken content, object who) {
	}

    public void OnClickAp(GameObject go)
    {
        
        // Ignored while quest commands are pending. Below maximum stamina it opens the use-item
        // prompt; at maximum it shows a confirmation text instead.
        if (HasCommand()) 
        {
            return;
        }

        int curAp = PlayerInfoUtil.curRealTimeAP;
        int maxAp = PlayerInfoUtil.maxAP;
        if (curAp < maxAp)
        {
            UseItemConfirmingData data = new UseItemConfirmingData(2, "", 1, true, null, UseItemConfirmingData.UserItemType.NormalType);
            ZENLANIX.Facade.Instance.stateManager.PushState("UserItemPrompt", data);
        }
        else
        {
            string text = StringUtil.GetString("chrome.stamina.confirmation");
            ConfirmDialogeData data = new ConfirmDialogeData(text, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null, false, 0);
            ZENLANIX.Facade.Instance.stateManager.PushState("confirmDialoge", data);
        }
    }
    public void ShowUseAp()
    {
        UseItemConfirmingData data = new UseItemConfirmingData(2, "", 1, true, null, UseItemConfirmingData.UserItemType.NormalType);
        ZENLANIX.Facade.Instance.stateManager.PushState("UserItemPrompt", data);
    }
    public void OnClickBp(GameObject go)
    {
        
        // Same flow as OnClickAp, but for mana and with item type 1.
        if (HasCommand()) 
        {
            return;
        }

        int curBp = PlayerInfoUtil.curRealTimeBP;
        int maxBp = PlayerInfoUtil.maxBP;
        if (curBp < maxBp)
        {
            UseItemConfirmingData data = new UseItemConfirmingData(1, "", 1, true, null, UseItemConfirmingData.UserItemType.NormalType);
            ZENLANIX.Facade.Instance.stateManager.PushState("UserItemPrompt", data);
        }
        else
        {
            string text = StringUtil.GetString("chrome.mana.confirmation");
            ConfirmDialogeData data = new ConfirmDialogeData(text, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null, false, 0);
            ZENLANIX.Facade.Instance.stateManager.PushState("confirmDialoge", data);
           
        }
    }

    /// <summary>
    /// Looks up the text by key and shows an OK-only confirmation, unless quest commands are
    /// pending.
    /// </summary>
    public static void OpenConfiromDialog(string key)
    {
        if (Instance.HasCommand()) 
        {
            return;
        }

        string text = StringUtil.GetString(key);
        ConfirmDialogeData data = new ConfirmDialogeData(text, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null, false, 0);
        ZENLANIX.Facade.Instance.stateManager.PushState("confirmDialoge", data);
    }

    public static void ShowMask(bool show ,int sceenGroup = 17)
    {
        var uiManager = ZENLANIX.Facade.Instance.screensManager;
        if (show)
        {
            // The created screen is kept in MaskScreen; removal below finds the screen by name and
            // group.
            MaskScreen = uiManager.CreateScreen("ScreenMask");
            uiManager.PushScreen(MaskScreen, sceenGroup);
        }
        else
        {
            uiManager.RemoveScreen("ScreenMask",sceenGroup);
        }
    }

    static Dictionary<string, int> hi = null;
}
