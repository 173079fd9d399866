/*
 * Runs the chat overlay as a static game state that leaves the previous screen visible. OnEnter
 * builds the screen and wires the expand, close and send buttons. On mobile it also configures the
 * native chat bar, creates a ChatSocket from the login data store and connects it. OnUpdate pops
 * at most one global-channel message per frame into a shared queue capped at 30. UpdateUI then
 * rebuilds the full list and a two-item message bar through data stores. Outgoing text from the
 * Unity input, the iOS input result or Android chat bar actions goes through doActualSend, which
 * enforces a minimum interval. Socket status, channel names and native events arrive through
 * handleAction. Expand and collapse chain two position tweens through their finish callbacks.
 */
using System;
using System.Collections.Generic;
using ValnoVia.NewInput;
using Newtonsoft.Json.Linq;
using ZENLANIX;
using FC.DS;
using ZENLANIX.UI;
using ZENLANIX.Net;
using ZENLANIX.State;
using UnityEngine;
using ValnoVia.Core;
using ValnoVia.Net;
using ValnoVia.Util;

class GameStateChatDialoge : GameState, IKInputTarget , IActionHandler
{
	public const string StateName="ChatDialoge";
	public const string DataStore_ChatContent="DataStoreChatContent";
	public const string DataStore_MessageBar="DataStoreMessageBar";

	public const bool USE_IOS_INPUT=true;
    /// <summary>
    /// Passed to the Android chat bar as its character limit.
    /// </summary>
    public const int MaxChatNum = 140;
	/// <summary>
	/// Queue cap used in OnUpdate; once full, each new message evicts the oldest.
	/// </summary>
	const int MaxChatItemNum = 30;
	const int MaxChatItemInOnePage = 3;

    /// <summary>
    /// doActualSend sends only when the elapsed time is strictly greater than this, so two sends
    /// within the same second or the next are not both accepted.
    /// </summary>
    const int ChatIntervalTime = 1; //second
    int lastChatTime;

    /// <summary>
    /// Static, so received messages survive leaving and re-entering the state; OnLeave clears only
    /// the derived lists, not this queue.
    /// </summary>
    static ChatContentItemQueue chatItemQueue = new ChatContentItemQueue();//全局聊天
    string DefaultStr = string.Empty;
    string DisconnectedTipStr = string.Empty;

    ChatSocket socket;
    string ch_Global = string.Empty;
    string ch_Alliance = string.Empty;

    /// <summary>
    /// Its "disable_chat" entry stops InitSocket from creating a socket.
    /// </summary>
    RENNOTO.KFlag<bool> flag = RENNOTO.BaseFlag.GetInstance<bool>("global");

    UITweenPosition tweenInput;
    UITweenPosition tweenContent;
    UINode chatContentListNode;
    UIGrid chatContentGrid;
    UIPanel chatContentPanel;    
    UINode messageListNode;

    bool isChatContentShow_ = false;
    /// <summary>
    /// The setter keeps the close button's visibility in step with whether the content panel is
    /// expanded.
    /// </summary>
    bool isChatContentShow
    {
        get {return isChatContentShow_;}
        set
        {
            isChatContentShow_ = value;
            if(closeBtn != null)
            {
                closeBtn.gameObject.SetActive(isChatContentShow_);
            }
        }
    }

	UINode closeBtn;

    /// <summary>
    /// Captured in OnEnter and restored when the iOS keyboard is dismissed, after
    /// iosKeyBoardPositionChanged has shifted and shrunk them.
    /// </summary>
    Vector2 containerOrigiPos = Vector2.zero;
    Vector2 chatPanelOrigiSize = Vector2.zero;
    Vector2 chatGridOrigiPos = Vector2.zero;
    
    ChatContentItemList chatItemList;
	ChatContentItemList barItemList;
    UILabel chatContentLable;
    UIInput chatContentInput;
	UIPanel ContainerNotAd;
	/// <summary>
	/// Set true when the iOS keyboard moves and false on cancel; OnClickSendBtn uses it to choose
	/// between the label text and realChatStr.
	/// </summary>
	bool keyBoardIsShow = false;
	string realChatStr = string.Empty;

    public override string id
    {
        get { return GameStateChatDialoge.StateName; }
    }

    public override bool HidePrevious
    {
        get { return false; }
    }

    public override bool IsStatic
    {
        get { return true; }
    }

    /// <summary>
    /// Both subscriptions end in OnStateActive, which shows or closes the Android chat bar.
    /// </summary>
    public override void Initialize()
    {
        Facade.Instance.stateManager.emitter.On<string>("EventStateActive",OnStateActive);
		Facade.Instance.emitter.On<bool> ("OnLoading", OnLoadingChange);
	}

    public override void Dispose()
    {
        base.Dispose();
    }

    protected override void OnContinued(string prevID)
    {
        SetMenuAndBackground();
    }

	UIScreen root;
    /// <summary>
    /// The screen is pushed into group 11, and OnLeave clears that same group. Node lookups depend
    /// on the screen existing first.
    /// </summary>
    protected override void OnEnter(object data)
    {
        root = base.CreateScreen(StateName);
        SetMenuAndBackground();
        base.PushScreen(root, 11);
        isChatContentShow = false;

        UINode inputPanelAnim = root.GetUINode("InputAnim");
        this.tweenInput = inputPanelAnim.GetComponent<UITweenPosition>();
        this.tweenInput.enabled = false;

        UINode chatContentAnim = root.GetUINode("ChatDialogContent");
        this.tweenContent = chatContentAnim.GetComponent<UITweenPosition>();
        this.tweenContent.enabled = false;
        // The content tween's target is one full screen height below its start, so playing it
        // forward moves the panel off screen.
        float distance = -root.size.y;
        Vector4 vto = new Vector4(0, distance, 0, 1);
        this.tweenContent.to = vto;
        
        //聊天界面展开收起对应的按钮事件
		UINode chatBtn = root.GetUINode("ChatBtn");
        UIEventListener listernChat = UIEventListener.Get(chatBtn.gameObject);
        listernChat.onClick = OnClickChatBtn;

		closeBtn = root.GetUINode("CloseBtn");
        listernChat = UIEventListener.Get(closeBtn.gameObject);
        listernChat.onClick = OnClickCloseBtn;
        // Set explicitly because the setter call above may run before closeBtn is assigned on a
        // first entry.
        closeBtn.gameObject.SetActive(isChatContentShow);

        //聊天界面发送按钮
        UINode sendBtn = root.GetUINode("SendBtn");
        listernChat = UIEventListener.Get(sendBtn.gameObject);
        listernChat.onClick = OnClickSendBtn;

        //内容布局
        ContainerNotAd = root.GetUINode("ContainerNotAd") as UIPanel;
        containerOrigiPos = ContainerNotAd.position;        
        
		chatContentListNode = root.GetUINode ("ChatMessageList");
		chatContentGrid = chatContentListNode as UIGrid;
		chatContentGrid.count = 0;
        chatGridOrigiPos = chatContentGrid.position;

        chatContentLable = root.GetUINode("ChatValueLabel") as UILabel;
       
        //默认显示的文字对应的数据
        chatContentInput = root.GetUINode("InputPanel").GetComponent<UIInput>();
        DefaultStr = StringUtil.GetString("chat.Input.Limit_Tip");
        DisconnectedTipStr = StringUtil.GetString("chat.Input.Connect_Tip");

		// On mobile, native input replaces the Unity panel. tweenInput is dropped, so on iOS both
		// button handlers return at their guard. On Android the chat bar drives the input instead.
		// The container height becomes 45 dip converted to pixels and then to UI units. barSize
		// and entered are kept for InitAndroidChatBar and OnStateActive.
		if (Application.isMobilePlatform) {
			barSize = (int)ContainerNotAd.size.x;
			KChatBarMgr.DefaultToggle = true;
			KChatBarMgr.setChatType ("chatbar_toggle");
			KChatBarMgr.setAcitionHandler (this);
			ContainerNotAd.enabled = false;
			tweenInput = null;

			UIPanel containerPanel = root.GetUINode ("MessageContainer") as UIPanel;
            Vector2 containSize = containerPanel.size;
            containSize.y = KPlatform.dip2px(45) / UIScreen.PixelDensity;
            containerPanel.size = containSize;

            entered = true;
		}

        // A grey placeholder is shown until text is entered or the connection state changes it.
        chatContentLable.text = DefaultStr;
        chatContentLable.color = Color.grey;

        //内容布局
        chatContentPanel = root.GetUINode("ChatMessagePanel") as UIPanel;
        chatPanelOrigiSize = chatContentPanel.size;

		messageListNode = root.GetUINode ("MessageList");
		UIGrid messageListGrid = messageListNode as UIGrid;
		messageListGrid.count = 0;

        // The data stores and both item lists must exist before UpdateUI below, which writes to
        // them. The queue may already hold messages from a previous entry.
        InitSocket();
        ConnectSocket();

        registerDataStore();
        this.chatItemList = new ChatContentItemList();
		this.barItemList = new ChatContentItemList ();
        // Starting the send timer here means the first send must also wait past ChatIntervalTime.
        lastChatTime = ZENLANIX.Time.Now;
        UpdateUI();
		
    }

    /// <summary>
    /// Tears down in the reverse order of OnEnter but leaves the socket and the static queue in
    /// place.
    /// </summary>
    protected override void OnLeave()
    {
		KChatBarMgr.closeChatBar ();
        base.ClearScreenGroup(11);
		unregisterDataStore ();
		chatItemList.list.Clear ();
		barItemList.list.Clear ();
    }

    void SetMenuAndBackground()
    {
    }

    /// <summary>
    /// getOtherInfo is the reply to OnViewPlayer's request and opens the player info state marked
    /// as another player; it is the only id reported as handled. chatUserUpdate refreshes the
    /// socket's login string for later connects.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            case "getOtherInfo":
                PlayerInfo pi = JSON.ParseObject<PlayerInfo>(data.ToString());
                pi.isOtherPlayer = true;
                GameState.PushState("playerInfo" , pi );
                return true;
            case "chatUserUpdate":
                if (socket != null && data.Value<string>("msg") != null)
                {
                    socket.LoginString = data.Value<string>("msg");
                }
                break;
        }
        return false;
    }

    public override void OnUpdate()
    {
        if (socket == null)
        {
            return;
        }

        // Only the global channel is polled, and at most one message per frame.
        CBasePack pack = socket.PopMsg(ch_Global);
        if (pack == null)
        {
            return;
        }
        KDebug.Log(
            "recv msg:{0} from:{1}",
            pack.recvContent.msg, pack.recvContent.userInfo.userName
        );
        Queue<RecvContent> queue = chatItemQueue.queue;
        // Keeps the queue at or below 30. With 30 queued, the oldest is dropped before the new one
        // is added, so the count stays 30.
        if (queue.Count < MaxChatItemNum)
        {
            queue.Enqueue(pack.recvContent);
        }
        else if(queue.Count == MaxChatItemNum)
        {
            queue.Dequeue();
            queue.Enqueue(pack.recvContent);
        }

        UpdateUI();
    }

	/// <summary>
	/// Rebuilds both lists from the whole queue every time. It does nothing when the queue is empty
	/// or the content data store is gone.
	/// </summary>
	private void UpdateUI ()
	{
		if (chatItemQueue.queue.Count == 0) {
			return;
		}

		DataStore ds = GameState.GetDataStore ( DataStore_ChatContent);
		if (ds == null) {
			return;
		}

		int index = 0;
		chatItemList.list.Clear();
		foreach (RecvContent rc in chatItemQueue.queue) {
			ChatContentItem item = new ChatContentItem();			
			item.recvContent = rc;
			int cardID = -1;
			// int.TryParse writes 0 to cardID when the avatar is not numeric, so the -1 start
			// value does not survive a failed parse.
			int.TryParse(rc.userInfo.avatar, out cardID);
			item.cardID = cardID;
			item.index = index;
			chatItemList.list.Add (item);
			index ++;
		}
		
		ds.SetValue("list", chatItemList.list);
		
		// The count is reset so that the relink below rebuilds the grid from the new list.
		chatContentGrid.count = 0;
		
		UICustomListLink linker = 
		UICustomListLink.Link<ChatContentItemDataLink>(chatContentListNode, DataStore_ChatContent,"list");
		linker.actions.On<string> ( "ClickViewChatPlayer" ,  OnViewPlayer);

		barItemList.list.Clear ();
		int size = chatItemList.list.Count;
		// The queue is known to be non-empty here, so size is at least 1. The bar shows the newest
		// one or two messages; with size 5 it shows items 3 and 4.
		if (size == 1) {
			barItemList.list.Add (chatItemList.list [0]);
		} else {
			barItemList.list.Add (chatItemList.list [size - 2]);
			barItemList.list.Add (chatItemList.list [size - 1]);
		}
		DataStore ds1 = GameState.GetDataStore ( DataStore_MessageBar);
		ds1.SetValue ("list", barItemList.list);
		UICustomListLink.Link<ChatBarItemDataLink>(messageListNode, DataStore_MessageBar,"list");

        // With fewer than 3 messages in a panel that fits, the list is top-aligned. Otherwise it
        // is anchored at the bottom so the newest messages are visible.
        if (chatContentPanel.fit && chatItemQueue.queue.Count < 3)
        {
            chatContentGrid.alignment = SpriteAlignment.TopLeft;
            chatContentGrid.unifiedPosition = Vector2.zero;
            chatContentPanel.Reset();
        }
        else
        {
            chatContentGrid.alignment = SpriteAlignment.BottomLeft;
            chatContentGrid.unifiedPosition = Vector2.up;
            chatContentPanel.Reset();
        }
	}	
	
	private void registerDataStore()
	{
		base.CreateDataStoreClass<ChatContentItemList>(DataStore_ChatContent);
		base.CreateDataStoreClass<ChatContentItemList>(DataStore_MessageBar);
	}
	
	private void unregisterDataStore()
	{
		base.DeleteDataStore(DataStore_ChatContent);
		base.DeleteDataStore(DataStore_MessageBar);
	}
	
    private void OnClickSendBtn(GameObject obj)
	{
        
		// The read is deferred a frame. While the keyboard is up the text is taken from the label,
		// otherwise from realChatStr kept by the last iOS cancel.
		if (Application.isMobilePlatform)
		{ 
			Coroutines.NextFrame(() => 
			{
			    if(this.keyBoardIsShow)
				{
					string currentChatContent = chatContentLable.text;
					KDebug.Log ("OnClick Send:{0}",currentChatContent);
					if (!string.IsNullOrEmpty (currentChatContent.Trim ())) {
						doActualSend (currentChatContent);
					}
				}
				else 
				{
					KDebug.Log ("OnClick Send:{0}",this.realChatStr);
					if (!string.IsNullOrEmpty (realChatStr.Trim ())) {
						doActualSend (realChatStr);
					}
				}
			}) ;
		} 
		else 
		{
			if (!string.IsNullOrEmpty (chatContentInput.value.Trim ())) {
				string chatContent = chatContentInput.value;
				doActualSend (chatContent);
			}
		}
	}

	/// <summary>
	/// All send paths end here. Sends inside the interval are dropped and the input is not cleared.
	/// After a successful send, the timer restarts and the placeholder returns.
	/// </summary>
	private void doActualSend (string msg)
	{
		int delta = ZENLANIX.Time.Since(lastChatTime);
		if (delta > ChatIntervalTime)
		{
			SendGroupMessage(msg);
			
			lastChatTime = ZENLANIX.Time.Now;
			chatContentLable.text = DefaultStr;
			chatContentLable.color = Color.grey;
			if(Application.isMobilePlatform)
			{
				realChatStr = string.Empty;
			}
			else
			{
				chatContentInput.value = string.Empty;
			}
		}
	}
	
    /// <summary>
    /// Acts only while the content panel is expanded. It plays the content tween back, and
    /// PlayTweenOnFinished then hides the input and flips the flag. The message bar is shown again
    /// and root.click is turned off.
    /// </summary>
    private void OnClickCloseBtn(GameObject obj)
    {
        // On Android tweenInput may be null because the native chat bar does the input animation.
        if ((tweenInput == null && Application.platform != RuntimePlatform.Android) || tweenContent == null)
        {
            return;
        }

        if (isChatContentShow)
        {
            resetChatContentGrid();

            tweenContent.finishedFunction = PlayTweenOnFinished;
            tweenContent.Play(false);
            if (tweenInput != null)
            {
                tweenInput.finishedFunction = null;
            }

            messageListNode.gameObject.SetActive(true);
            if (root != null)
            {
                root.click = false;
            }
        }
    }

    /// <summary>
    /// Collapsing works like OnClickCloseBtn. Expanding plays the input tween first, and its finish
    /// callback then plays the content tween. On Android without tweenInput nothing starts here;
    /// content moves through PlayTweenOnFinished_Android when the chat bar reports
    /// kchat_ac_toggle_tween_end.
    /// </summary>
    private void OnClickChatBtn(GameObject obj)
    {
        if ((tweenInput == null && Application.platform != RuntimePlatform.Android) || tweenContent == null)
        {
            return;
        }
        resetChatContentGrid();   
        if (isChatContentShow)
        {
            tweenContent.finishedFunction = PlayTweenOnFinished;
            tweenContent.Play(false);
            if(tweenInput != null)
            {
                tweenInput.finishedFunction = null;
            }

            messageListNode.gameObject.SetActive(true);
			if (root != null) {
				root.click = false;
			}
        }
        else
        {
            if(tweenInput != null)
            {
                tweenInput.finishedFunction = PlayTweenOnFinished;
                tweenInput.Play(true);
            }
            tweenContent.finishedFunction = null;

			messageListNode.gameObject.SetActive (false);
			if (root != null) {
				root.click = true;
			}
        }
    }

    /// <summary>
    /// Unlike PlayTweenOnFinished, this sets the shown flag from the direction the chat bar reports
    /// instead of flipping it.
    /// </summary>
    private void PlayTweenOnFinished_Android(bool toggleOut)
    {
        resetChatContentGrid();
        if (toggleOut)
        {            
            tweenContent.finishedFunction = null;
            tweenContent.Play(true);
        }
        else
        {
            tweenContent.finishedFunction = null;
            tweenContent.Play(false);
        }
        isChatContentShow = toggleOut;
    }
    /// <summary>
    /// Second step of each toggle. After the content collapses, the input is tweened away, through
    /// the chat bar on Android. After the input expands, the content is tweened in. The flag flips
    /// only after the step is started.
    /// </summary>
    private void PlayTweenOnFinished()
    {
        if ((tweenInput == null && Application.platform != RuntimePlatform.Android) || tweenContent == null)
        {
            return;
        }

        if (isChatContentShow)
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                KChatBarMgr.tweenToToggle (false, -1);
            }else
            {
                tweenInput.Play(false);
            }
           
        }
        else
        {
            tweenContent.Play(true);
        }
        isChatContentShow = !isChatContentShow;
    }

    /// <summary>
    /// Returns the grid to top-left so tweens start from a known layout.
    /// </summary>
    private void resetChatContentGrid()
    {
        if(chatContentGrid != null && chatContentPanel != null)
        {
            chatContentGrid.alignment = SpriteAlignment.TopLeft;
            chatContentGrid.unifiedPosition = Vector2.zero;
            chatContentPanel.Reset();
        }
    }

    /// <summary>
    /// The local player's own id opens an empty PlayerInfo directly. Any other id sends
    /// getOtherInfo, whose reply OnNetEvent handles.
    /// </summary>
    public void OnViewPlayer(string playerID)
    {
        if (PlayerInfoUtil.uid.ToString() == playerID)
        {
            PlayerInfo pi = new PlayerInfo();
            GameState.PushState("playerInfo", pi);
        }
        else
        {
            Request req = GameState.GetRequest("getOtherInfo");
            req.AddData("other", playerID);
            GameState.SendRequest(req, null);
        }
    }

    /// <summary>
    /// Entry point for socket and native callbacks; unknown types fall through to the Android chat
    /// bar handler.
    /// </summary>
    public void handleAction(string type, object data, object sender)
    {
        KDebug.Log(" handle Action type:{0}  data:{1}", type, data);
        switch (type)
        {
            case "socket_status_changed":
                // The status arrives boxed as an int and is unboxed before the enum cast.
                HandleStatus((KSocketStatus)(int)data);
                break;
            case "ac_groups":
                string[] groups = data as string[];
                if (groups != null && groups.Length > 0)
                {
                    // The first group name is the global channel used for polling and sending; a
                    // second, if present, is stored as the alliance channel.
                    ch_Global = groups[0];
                    if (groups.Length > 1)
                    {
                        ch_Alliance = groups[1];
                    }
                }
                break;
            case "socket_exception":
                if (exCount < 2)
                {
                    exCount++;
                }
                break;
            default:
                handleAndroidAction(type, data, sender);
                break;
        }
    }

    #region 三方库回调接口
    /// <summary>
    /// Status changes are applied only while isShow is set.
    /// </summary>
    protected void HandleStatus(KSocketStatus status)
    {
        switch (status)
        {
            case KSocketStatus.CLOSED:
				if (isShow) {
					handleDisconnected ();
				}
                break;
            case KSocketStatus.OPEN:
				if (isShow) {
					handleConnected ();
				}
                break;
            default:
                break;
        }
    }
    #endregion

    private ChatIOSInput iosInput;
    bool entered = false;

    void handleConnected()
    {
		// Outside the editor with an iOS input, that input is notified; otherwise the Unity input
		// is re-enabled.
		if (!Application.isEditor && (iosInput != null)) {
			iosInput.NotifyConnectedStatus (true);
		} else if (chatContentInput != null){
			chatContentInput.enabled = true;
		}

		if (chatContentLable != null) {
			chatContentLable.SetData(DefaultStr);
		}

		if (!Application.isEditor) {
			KChatBarMgr.setInputEnable (true);
			KChatBarMgr.SetHint (DefaultStr);
		}
    }
    /// <summary>
    /// Disables input, shows the disconnected hint and immediately schedules a reconnect.
    /// </summary>
    void handleDisconnected()
    {
		if (!Application.isEditor && (iosInput != null)) {
			KInputMgr.closeInput();	
			iosInput.NotifyConnectedStatus(false);
		} else if (chatContentInput != null){
			chatContentInput.enabled = false;
		}

		if (chatContentLable != null) {
			chatContentLable.SetData(DisconnectedTipStr);
		}
		if (!Application.isEditor) {
			KChatBarMgr.setInputEnable (false);
			KChatBarMgr.SetHint (DisconnectedTipStr);
		}
        
        ReConnect();
    }

    void OnConnectStatusChanged()
    {

    }

    /// <summary>
    /// A single socket is created and then reused on later entries, since it is never nulled. Its
    /// login string, host and port come from the "login" data store.
    /// </summary>
    void InitSocket()
    {
        if (flag.Get("disable_chat"))
        {
            KDebug.LogError("Disable Chat by Debug Test");
            return;
        }

        if (socket == null)
        {
            socket = new ChatSocket();
            socket.handler = this;
            var ds = GameState.GetDataStore("login") as DataStoreJson;
            socket.LoginString = ds.GetValue<string>("chat.msg");
            socket.host = ds.GetValue<string>("chat.serverInfo.host");
            socket.port = ds.GetValue<int>("chat.serverInfo.port");
            socket.DEBUG = true;
        }
    }

    void ConnectSocket()
    {
        if (socket == null)
        {
            return;
        }
        // ReConnect passes its computed gap in this same argument.
        socket.Connect(-1f);
    }

    void CloseSocket()
    {
        if (socket == null)
        {
            return;
        }
        socket.Close();
    }

    void SendGroupMessage(string message)
    {
        if (socket == null)
        {
            return;
        }
        //https://stackoverflow.com/questions/9142888/removing-4-byte-unicode-characters-from-java-string?answertab=votes#tab-top?answertab=votes#tab-top
		message = ValnoVia.Util.KUtil.filterInvalidUTF83Char(message);
        socket.SendGroupMsg(message, ch_Global ,true);
    }

    float timeGap = 5f;
    /// <summary>
    /// The longer the last connection was kept, the shorter the wait. Example: a LastKeptTime of 75
    /// gives 5, 15 gives 30 and 120 gives 1; the bounds are strict, so exactly 100 gives 5.
    /// </summary>
    void ReConnect()
    {
        if (socket == null)
        {
            return;
        }
        float preKeptTime = socket.LastKeptTime;
        if (preKeptTime > 100)
        {
            timeGap = 1;
        }
        else if (preKeptTime > 60)
        {
            timeGap = 5;
        }
        else if (preKeptTime > 20)
        {
            timeGap = 10;
        }
        else
        {
            timeGap = 30;
        }

        socket.Connect(timeGap);
    }

	#region for ios input
	/// <summary>
	/// Handles results from the iOS input: send, cancel (keep the text and restore the layout) and
	/// keyboard movement.
	/// </summary>
	public void handleResut (KInputResult result)
	{
		string inputText = result.inputText;
		inputText = KUtil.filterInvalidUTF83Char (inputText);
		switch (result.action) {
		case KInputResultAction.KInputResultActionSend:
			if (!string.IsNullOrEmpty (inputText.Trim ())) {
				doActualSend (inputText);
			}
			break;
		case KInputResultAction.KInputResultActionInputCancel:
			this.realChatStr = inputText;
			this.iosInput.firstShowStr = realChatStr;
			keyBoardIsShow = false;
			// An empty result brings back the placeholder text, though its colour is not set here.
			if (inputText == string.Empty) {
				chatContentLable.text = DefaultStr;
			} else {			
				chatContentLable.text = inputText;
			}
            ContainerNotAd.position = containerOrigiPos;
            chatContentPanel.size = chatPanelOrigiSize;
            chatContentPanel.Reset();
			break;
		case KInputResultAction.KInputResultActionKeyBoardChanged:
			KRect rect = result.extraData.keyboard;
            iosKeyBoardPositionChanged(rect);
			break;
		default:
			break;
		}
	}

    /// <summary>
    /// The keyboard height is converted from dip to pixels, then to UI units by dividing by
    /// PixelDensity. The container moves down and the chat panel shrinks by that amount, with the
    /// grid bottom-aligned so the latest messages stay above the keyboard.
    /// </summary>
    private void iosKeyBoardPositionChanged (KRect kr)
    {
        int kbShowedHeight = KPlatform.dip2px (kr.height);
        Vector2 kbPos = new Vector2 (containerOrigiPos.x, containerOrigiPos.y - kbShowedHeight / UIScreen.PixelDensity);
        ContainerNotAd.position = kbPos;

        Vector2 chatSize = new Vector2(chatPanelOrigiSize.x , chatPanelOrigiSize.y - kbShowedHeight / UIScreen.PixelDensity);
        chatContentPanel.size = chatSize;

        chatContentGrid.alignment = SpriteAlignment.BottomLeft;
        chatContentGrid.unifiedPosition = Vector2.up;
        chatContentPanel.Reset();

        keyBoardIsShow = true;
    }
    #endregion

    /// <summary>
    /// Applies only on Android after a mobile OnEnter. The bar is shown only when "chrome" is the
    /// top state and neither loading nor FTE is active; otherwise an initialized bar is closed.
    /// </summary>
    void OnStateActive(string id)
    {
        string topState = Facade.Instance.stateManager.GetTopStateName ();
        if (Application.platform != RuntimePlatform.Android || !entered) {
            return;
        }
        if (topState == "chrome" && !GameStateLoading.isLoadingShow && !GameStateFTE.IsInFte) {
            InitAndroidChatBar ();
            KChatBarMgr.showChatBar (false);
        } else {
            if (initedChatBar) {
                KChatBarMgr.closeChatBar ();
            }
        }
    }

    /// <summary>
    /// The show value is ignored; the bar's visibility is re-evaluated from the current state.
    /// </summary>
    void OnLoadingChange (bool show)
    {
        OnStateActive (string.Empty);
    }

    bool initedChatBar = false;
    int barSize;
    /// <summary>
    /// Configures the native bar once. Its width is barSize, captured in OnEnter, scaled back to
    /// pixels by PixelDensity.
    /// </summary>
    protected void InitAndroidChatBar()
    {
        if (initedChatBar)
        {
            return;
        }
        initedChatBar = true;
        KChatBarMgr.DefaultToggle = true;
		KChatBarMgr.setChatType ("chatbar_toggle");
        KChatBarMgr.setAcitionHandler(this);
		KChatBarMgr.showChatBar (false);
		KChatBarMgr.SetMaxChars(MaxChatNum);
		KChatBarMgr.setHideKeyBoardWhileTouchOut(true);
		KChatBarMgr.setSize((int)(barSize * UIScreen.PixelDensity), 0);
		KChatBarMgr.setSendButtonText (StringUtil.GetString("common.send"));
        KChatBarMgr.SetHint(DefaultStr);
		
    }

	int exCount = 0;
    public void handleAndroidAction(string action, object data, object sender)
    {
        switch (action)
        {
            // Both send actions pass only strings that are not blank after trimming.
            case "kchat_ac_ime_send":
            case "kchat_ac_send":
                string msg = data as string;
				if (msg != null && msg.Length > 0 && msg.Trim().Length > 0)
                {
                    doActualSend(msg);
                }
                break;
			case "kchat_ac_ime_backpress":
				break;
			case "kcaht_ac_chatbar_backpress":
					// The chat bar's back press only sets EscapeResponseManager.frameEscape.
					EscapeResponseManager.frameEscape = true;
                break;
			case "kchat_ac_plus_btn_click":
				break;
			case "kchat_ac_pos_changed":				
				break;
			case "kchat_ac_keyboard_showed":
				break;
			case "kchat_ac_keyboard_hidden":
				break;
			case "AC_ON_RESUME":
				break;
			case "kchat_ac_toggle_tween_end":
			{
				// The payload is compared as text, case-insensitively, against "true".
				bool toggled_out = data.ToString().ToLower() == "true"; 
				KDebug.Log("================ Android Chat  Toggled out:{0}", toggled_out); 
				PlayTweenOnFinished_Android(toggled_out);
			}
				break;
            default:
                break;
        }
    }
}
