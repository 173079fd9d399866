/*
 * Modal confirm dialog shown over the previous state. OnEnter shows a mask, fills the dialog from
 * ConfirmDialogeData unless a locked one is already held, arranges and wires the buttons by
 * ButtonFlag, emits "OnConnecting" false and registers OK and Cancel with EscapeResponseManager.
 * Each button pops the state when ShouldPop allows it, then calls the callback: true for OK and
 * Buy, false for Cancel. The text can be replaced while open through the UpdateContent event, and
 * OnLeave undoes the registration, the mask and the created screens.
 */
using UnityEngine;
using ZENLANIX.UI;


class GameStateConfirmDialoge : ZENLANIX.State.GameState
{
	public const string StateName = "confirmDialoge";

	public const string UpdateContent = "GameStateConfirmDialoge_updateContent";
	
	private ConfirmDialogeData confirmDialogeData;
	
	private UIScreen confirmDialoge;
	
	private UINode okPanel;
	
	private UINode cancelPanel;

	private UIScreen backMaskScreen;
	
	public override string id
	{
		get { return StateName; }
	}

    public override bool HidePrevious
    {
        get { return false; }
    }

	public override void Initialize ()
	{
		ZENLANIX.Facade.Instance.emitter.On<ConfirmDialogeData>(
		    UpdateContent,	OnUpdateContent);
	}
	
	public override void Dispose ()
	{
		base.Dispose ();
	}
	
	protected override void OnEnter(object data)
	{
		ShowMask(true); 
		confirmDialoge = CreateScreen(StateName);
		
		// A locked data object from an earlier entry is kept and the new data is ignored;
		// otherwise data must be a ConfirmDialogeData, since its fields are read below.
		if (confirmDialogeData == null || !confirmDialogeData.locked) 
		{
						confirmDialogeData = (data as ConfirmDialogeData);
				}
			
		SetConfirmDialogeData(confirmDialoge, confirmDialogeData);
		

		
		okPanel = confirmDialoge.GetUINode("ButtonOKPanel");
		cancelPanel = confirmDialoge.GetUINode("ButtonCancelPanel");

		// Positions are fractions of the screen: Both puts OK at 25% and Cancel at 75% across, 70%
		// down; OK-only centres it at 75% down. Cancel and Buy keep their prefab positions.
		if (confirmDialogeData.buttonFlag == ConfirmDialogeData.ButtonFlag.Both) 
		{
			Vector2 offset = new Vector2(0.25f,0.7f);
			okPanel.unifiedPosition = offset;
			offset.x = 0.75f;
			cancelPanel.unifiedPosition = offset;			
		}
		else if(confirmDialogeData.buttonFlag == ConfirmDialogeData.ButtonFlag.OK)
		{
			Vector2 offset = new Vector2(0.5f,0.75f);
			okPanel.unifiedPosition = offset;	
		}
		
		UINode node = confirmDialoge.GetUINode("ButtonCancel");
		
		if(node)
		{
			UIEventListener listener = UIEventListener.Get(node.gameObject);
            listener.onClick = OnCancel;		
		}
		
		node =  confirmDialoge.GetUINode("ButtonOK");
		
		if(node)
		{
			UIEventListener listener = UIEventListener.Get(node.gameObject);
            listener.onClick = OnOK;
			
			UILabel okLabel = confirmDialoge.GetUINode("ok_value") as UILabel;
			string cLabel_ok = StringUtil.GetString( "confirmDialog.ok" );
			okLabel.SetData(cLabel_ok);
        }

		UINode buyingNode = confirmDialoge.GetUINode("BuyOrUseBtn");
		if (buyingNode) {
			UIEventListener btnListener = UIEventListener.Get( buyingNode.gameObject );
			btnListener.onClick = OnBuy;
		} 

		base.PushScreen(confirmDialoge,(int)ScreenGroupEnum.Mask);
		// Lowers GameStateConnecting's counter by one, which can clear its waiting screen.
		ZENLANIX.Facade.Instance.emitter.Emit<bool>("OnConnecting", false);

		// Runs after the buttons are shown or hidden, since only active buttons register; Cancel
		// gets priority 1 over OK's 0, so Escape presses Cancel when both are shown.
		RegisterResponseButton();
	}

	protected override void OnLeave ()
    {
		// Must run before confirmDialoge is nulled, or it returns early and the buttons stay
		// registered.
		UnRegisterResponseButton();
		confirmDialoge = null;
		ShowMask(false);
		ClearScreensCreated();
	}

	private void OnCancel(GameObject obj)
	{
		// With no data the state still pops and no callback runs; the pop is requested before the
		// callback is called.
		if((confirmDialogeData == null)||(confirmDialogeData.ShouldPop(ConfirmDialogeData.ButtonFlag.Cancel)))
		{
            base.PopState();
		}
		
		if(confirmDialogeData != null && confirmDialogeData.confirmCallBack != null)
		{
			confirmDialogeData.confirmCallBack(false);
		}
	}
	
	private void OnOK(GameObject obj)
	{
		if((confirmDialogeData == null)||(confirmDialogeData.ShouldPop(ConfirmDialogeData.ButtonFlag.OK)))
		{
            base.PopState();
		}
	
		if(confirmDialogeData != null && confirmDialogeData.confirmCallBack != null)
		{
			confirmDialogeData.confirmCallBack(true);
		}
	}

	/// <summary>
	/// Buy reports true to the callback, the same as OK.
	/// </summary>
	private void OnBuy(GameObject obj)
	{
		if((confirmDialogeData == null) || (confirmDialogeData.ShouldPop(ConfirmDialogeData.ButtonFlag.Buy))) {
            base.PopState();
		}
		
		if(confirmDialogeData != null && confirmDialogeData.confirmCallBack != null) {
			confirmDialogeData.confirmCallBack(true);
		}
	}
	
	private void SetConfirmDialogeData(UIScreen screen, ConfirmDialogeData data)
	{
		UILabel LabelDecript = screen.GetUINode("ConfirmDialoge_Desc") as UILabel;

		LabelDecript.SetData(data.description);

        ZENLANIX.Debug.Log("................ :" + data.description);
		
		bool showCancel = true;
		bool showOK = true;
		bool showBuy = false;
		
		switch(data.buttonFlag)
		{
		case ConfirmDialogeData.ButtonFlag.None:
			showCancel = false;
			showOK = false;
			break;
		case ConfirmDialogeData.ButtonFlag.OK:
			showCancel = false;
			break;
		case ConfirmDialogeData.ButtonFlag.Cancel:
			showOK = false;
			break;
		case ConfirmDialogeData.ButtonFlag.Buy://added as use dialog or buy dialog in plaza menu
			showCancel = true;
			showOK = false;
			showBuy = true;
			break;
		}
		
		screen.GetUINode("ButtonOKPanel").gameObject.SetActive(showOK);
		screen.GetUINode("ButtonCancelPanel").gameObject.SetActive(showCancel);
		screen.GetUINode("ButtonBuyPanel").gameObject.SetActive(showBuy);
		
		if(showBuy)
		{
			// The price label is filled only for the buy layout.
			screen.GetUINode("ItemPrice").SetData(data.prices.ToString());
		}
	}

	/// <summary>
	/// Refreshes only what is on screen; confirmDialogeData is not replaced, so ShouldPop and the
	/// callback still use the data from OnEnter.
	/// </summary>
	public void OnUpdateContent(ConfirmDialogeData data)
    {
        ZENLANIX.Debug.Log("................ :" + data.description);
		if(confirmDialoge != null)
		{
			SetConfirmDialogeData(confirmDialoge, data);
		}
	}

	void ShowMask(bool show)
	{
		if(show)
		{
			// The mask goes into the Mask group first, and the dialog is pushed into the same
			// group after it.
			backMaskScreen = CreateScreen("ScreenMask");
			PushScreen(backMaskScreen,(int)ScreenGroupEnum.Mask);
		}
		else
		{
			RemoveScreen("ScreenMask",(int)ScreenGroupEnum.Mask);
		}
	}

	void UnRegisterResponseButton()
	{
		if(confirmDialoge == null)
		{
			return;
		}
		
		UINode node = confirmDialoge.GetUINode("ButtonOK");
		UINode node1 = confirmDialoge.GetUINode("ButtonCancel");
		
		if(node != null && node.gameObject.activeInHierarchy)
		{
			EscapeResponseManager.UnRegisterResponse(node.gameObject);
		}
		
		if(node1 != null && node1.gameObject.activeInHierarchy)
		{
			EscapeResponseManager.UnRegisterResponse(node1.gameObject);
		}
	}
	
	void RegisterResponseButton()
	{
		if(confirmDialoge == null)
		{
			return;
		}
		
		UINode node = confirmDialoge.GetUINode("ButtonOK");
		UINode node1 = confirmDialoge.GetUINode("ButtonCancel");
		
		if(node != null && node.gameObject.activeInHierarchy)
		{
			EscapeResponseManager.RegisterResponse(node.gameObject,"OnClick", 0);
		}
		
		if(node1 != null && node1.gameObject.activeInHierarchy)
		{
			EscapeResponseManager.RegisterResponse(node1.gameObject,"OnClick", 1);
		}
	}
	
}
