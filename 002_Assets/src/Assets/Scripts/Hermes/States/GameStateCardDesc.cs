/*
 * Shows a faction card description screen in the tutorial flow and lets the player confirm or
 * cancel the choice. The data passed on entry goes into a data store, which feeds the portrait
 * binding and is later read for "factionID". In offline mode, confirming records the faction
 * locally. Otherwise it sends an "FTESetRace" request, and the matching net event moves to the
 * "chrome" state. The mask screen is pushed at layer 20 on show; on leave it is removed along with
 * the description screen at layer 22.
 */
using System.Collections;
using System.Collections.Generic;
using ZENLANIX.State;
using ZENLANIX.UI;
using ZENLANIX.Net;

public class GameStateCardDesc : GameState
{
	public const string StateName = "CardDesc";
	public const string CoroutinTag = "CardDescTag";
	public const string FactionDesc = "FactionDesc";

	private UINode figure;
	private UINode starDesc;
	private UINode cancelBtn;
	private UINode okBtn;
	public override string id
	{
		get
		{
			return StateName;
		}
	}

	public virtual bool IsStatic
	{
		get
		{
			return false;
		}
	}

	private UIScreen fteMaskScreen;

	public override void Initialize()
	{
		// Creates the store that OnEnter fills and OnConfirm reads, so it has to exist before
		// either one runs.
		CreateDataStoreClass<GameStateFaction.FactionInfo>(FactionDesc);
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	public override bool OnNetEvent(string id, Newtonsoft.Json.Linq.JToken data)
	{
		switch (id)
		{
		case "FTESetRace":
			GameState.GotoState("chrome", null);
			break;
		}
		return false;
	}

	protected override void OnEnter(object data)
	{
		// The whole entry payload is stored under the empty key, so the "card" and "factionID"
		// reads below depend on the shape of that payload.
		GameState.GetDataStore(FactionDesc).SetValue(string.Empty, data);


		UIScreen screen = CreateScreen(StateName);
		// Layer 22 sits above the mask at 20, and OnLeave pops this same layer.
		PushScreen(screen, 22);

		UIReference portait = screen.GetUINode("ID_Portait") as UIReference;
		figure = portait.refObject;
		starDesc = screen.GetUINode("ID_StarDesc");

		cancelBtn = screen.GetUINode("Cancel");
		UIEventListener cancelEvents = UIEventListener.Get(cancelBtn.gameObject);
		cancelEvents.onClick = OnCancel;

		okBtn = screen.GetUINode("Confirm");
		cancelEvents = UIEventListener.Get(okBtn.gameObject);
		cancelEvents.onClick = OnConfirm;

		// The portrait binds to the store's "card" value, which is why the store is filled before
		// this point.
		UIDataLinkPortrait.Link(figure, FactionDesc, "card");
		UILabel DescStar = screen.GetUINode("StarLabel") as UILabel;
		DescStar.SetData(StringUtil.GetString("fte.desc.star"));
		UILabel DescMana = screen.GetUINode("ManaLabel") as UILabel;
		DescMana.SetData(StringUtil.GetString("fte.desc.cost"));
		UILabel DescUpgrade = screen.GetUINode("UpgradeLabel") as UILabel;
		DescUpgrade.SetData(StringUtil.GetString("fte.desc.hpatk"));
		UILabel DescHp = screen.GetUINode("HpAtkLabel") as UILabel;
		DescHp.SetData(StringUtil.GetString("fte.desc.evolve"));

		UILabel cancelLabel = screen.GetUINode("CancelLabel") as UILabel;
		cancelLabel.SetData(StringUtil.GetString("common.cancel"));
		UILabel okLabel = screen.GetUINode("ConfirmLabel") as UILabel;
		okLabel.SetData(StringUtil.GetString("sidebar.faction.confirm"));
	}

	protected override void OnLeave()
	{
		ShowMask(false);

		PopScreen(22);
	}

	protected override void OnShow()
	{
		ShowMask(true);
	}

	private void SetMenu()
	{

	}

	private IEnumerator PlayDescAnim()
	{
		// The star text starts fully transparent and fades in over one second, starting half a
		// second after the portrait tween begins.
		starDesc.color = new UnityEngine.Color(1f, 1f, 1f, 0f);
		UITweenPosition tween = figure.GetComponent<UITweenPosition>();
		tween.ResetToBeginning();
		tween.PlayForward();

		yield return new UnityEngine.WaitForSeconds(0.5f);
		UITweenColor.Begin(starDesc.gameObject, 1f, new UnityEngine.Color(1f, 1f, 1f, 1f));

		yield return new UnityEngine.WaitForSeconds(0.5f);

		SetMenu();
	}

	private void OnConfirm(UnityEngine.GameObject obj)
	{
		if (GameStateFTE.IsOfflineFte)
		{
			// The unboxing cast throws if the stored value is not a boxed int.
			int factionID = (int)GameState.GetDataStore(FactionDesc).GetValue("factionID");
			GameStateFTE.FTESelectRace = factionID;

			GameStateFTE.EmitFTEMsgs(FTEMsgDef.EventType.FactionTip, 1);

			GameStateFTE fte = ZENLANIX.Facade.Instance.stateManager.GetState("FTE") as GameStateFTE;
			// The analytics call is skipped when no state is registered under "FTE".
			if (fte != null) fte.SendFTEBI(1, 30);
		}
		else
		{
			// When the server answers, it raises "FTESetRace", which OnNetEvent handles by going
			// to "chrome".
			Request request = GameState.GetRequest("FTESetRace");

			int factionID = (int)GameState.GetDataStore(FactionDesc).GetValue("factionID");
			request.AddData("race", factionID);

			GameState.SendRequest(request);
			// The step is recorded right after sending, without waiting for the server's reply.
			FTEMessageRecord.SetFTEStep(FTEMsgDef.EventType.FactionTip, 1);
		}
	}

	private void OnCancel(UnityEngine.GameObject obj)
	{
		PopState();
	}

	private void ShowMask(bool show)
	{
		if (show)
		{
			fteMaskScreen = CreateScreen("ScreenMask");
			PushScreen(fteMaskScreen, 20);
		}
		else
		{
			RemoveScreen("ScreenMask", 20);
		}
	}
}
