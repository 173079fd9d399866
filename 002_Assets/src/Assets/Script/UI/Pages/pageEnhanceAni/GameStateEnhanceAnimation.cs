/*
 * Game state that plays the card-enhancement animation and then hands the same result on to the
 * "enhanceResult" state. On enter it creates the "DataStoreEnhanceResult" store, fills it with the
 * result object passed in, and starts loading the "summon" scene. Once the scene starts, a
 * coroutine shows the new figure, lights one mount point per consumed card, plays a sound, and
 * moves to the result state. On leave it deletes the store and unloads the scene, so each enter
 * needs its matching leave.
 */
using System.Collections;
using ZENLANIX;
using ZENLANIX.DS;
using ZENLANIX.Scene;
using ZENLANIX.State;
using UnityEngine;

public class GameStateEnhanceAnimation:GameState
{
	public const string StateName = "enhanceAnimation";
	
	private GameStateEnhanceResult.EnhanceResultData resultData;
	
	public override string id {
		get { return StateName; }
	}
	
	public override void Initialize ()
	{

	}
	
	private void RegisterDataStore()
	{
		CreateDataStoreClass<GameStateEnhanceResult.EnhanceResultData>("DataStoreEnhanceResult");
	}
	
	private void UnRegisterDataStore()
	{
		DeleteDataStore("DataStoreEnhanceResult");
	}

	protected override void OnEnter (object data)
	{
		RegisterDataStore();

		// If data is of another type, resultData keeps what an earlier entry stored, or stays null
		// the first time.
		if (data is GameStateEnhanceResult.EnhanceResultData) {
			resultData = data as GameStateEnhanceResult.EnhanceResultData;
		}

		
		GameState.GetDataStore ("DataStoreEnhanceResult").SetValue (string.Empty, resultData);
			
		Coroutines.Run (LoadScene ("summon", OnSceneStart));
	}
	
	protected override void OnShow()
	{
		SetMenuAndBackground();	
	}

	private void SetMenuAndBackground()
	{
		GameState.DisableState("Background");
	
		GameState.DisableState("menu");
	}

	protected override void OnLeave ()
	{
		UnRegisterDataStore();
		UnloadScene ("summon");
	}
	
	private void OnSceneStart (SceneController sc)
	{
		ZENLANIX.Debug.Log ("Loading scene ok");
		Coroutines.Run (PlayerUpgradeAnim(sc));
	}

	private IEnumerator PlayerUpgradeAnim(SceneController sc)
	{
		if (resultData == null) {
			yield break;
		}
		
		DeckItemVO figureList = resultData.newCard;
		GameObject mountPoint = sc.GetMountPoint ("FigureAnim");
		
		yield return new WaitForSeconds (1.2f);
		BattleFigure.Link (mountPoint, "DataStoreEnhanceResult", "newCard", sc.camera, 1.0f, 1.0f, true, false);
		
		// Mount points are named enhance_0, enhance_1 and so on; with a count of 3 they appear 0.3
		// s apart, about 0.9 s in all.
		for (int i = 0, count = resultData.selectedCardsCount; i < count; i++) {
			GameObject selectPoint = sc.GetMountPoint ("enhance_" + i);
			selectPoint.SetActive(true);
			yield return new WaitForSeconds (0.3f);
		}
		
		//最后显示Result部分
		SoundHelper.PlaySFX ("SFX/Piece/Enhance");
		GameObject enhance_point = sc.GetMountPoint ("enhance");
		enhance_point.SetActive (true);
		
		yield return new WaitForSeconds (2f);
		GameState.GotoState("enhanceResult", resultData);
	}
	
}
