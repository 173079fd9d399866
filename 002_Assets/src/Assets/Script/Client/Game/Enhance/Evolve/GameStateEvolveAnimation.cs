/*
 * Plays the evolve animation in the summon scene and then moves to the evolve result state.
 * OnEnter publishes the result data to DataStoreEvolveResult, which the BattleFigure links read by
 * field name, and then loads the scene. Once the scene is loaded, two coroutines run side by side
 * on fixed delays. The first shows fatherCard and motherCard after 2 seconds and plays the scene
 * animation. The second plays the sound at 2.5 seconds, shows newCard at 3 seconds and leaves for
 * evolveResult at 4.2 seconds.
 */
using UnityEngine;
using System.Collections;
using ZENLANIX;
using ZENLANIX.Scene;
using ZENLANIX.State;
using ZENLANIX.UI;


public class GameStateEvolveAnimation : GameState
{
	public const string StateName = "evolveAnimation";

	public override string id { get { return StateName; } }
	
	private GameStateEvolveResult.EvolveResultData resultData;
	public override void Initialize()
	{
		
	}
	
	private void RegisterDataStore()
	{
        CreateDataStoreClass<GameStateEvolveResult.EvolveResultData>("DataStoreEvolveResult");
	}
	
	private void UnRegisterDataStore()
	{
        DeleteDataStore("DataStoreEvolveResult");
	}
	
	protected override void OnEnter (object data)
	{
		RegisterDataStore();
		
		// If data is not EvolveResultData, the value held from before is published instead.
		if(data is GameStateEvolveResult.EvolveResultData)
		{
			resultData = data as GameStateEvolveResult.EvolveResultData;
		}
        GameState.GetDataStore("DataStoreEvolveResult").SetValue(string.Empty, resultData);
		Coroutines.Run(LoadScene("summon", OnSceneStart));
	}
	
	protected override void OnShow ()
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
		UnloadScene("summon");
	}
	
	private void OnSceneStart(SceneController sc)
	{
		ZENLANIX.Debug.Log("Loading scene ok");
		Coroutines.Run(PlayerUpgradeAnim(sc));
		Coroutines.Run(PlayerResultAnim(sc));
	}
	
	private IEnumerator PlayerUpgradeAnim(SceneController sc)
	{
		// Without result data, neither coroutine shows anything, and this state does not move on
		// from here.
		if(resultData == null)
		{
			//异常情况，没有办法  出错就退了算啦
			yield break;
		}
		
		DeckItemVO cardInfo = resultData.newCard;
		GameObject mountPoint = sc.GetMountPoint("FigureAnim");
		GameObject emptyPoint = sc.GetMountPoint("evolve");
		
		yield return new WaitForSeconds(2f);
        BattleFigure.Link(mountPoint, "DataStoreEvolveResult", "fatherCard", sc.camera, 1f, 1f, true, false);
        BattleFigure.Link(emptyPoint, "DataStoreEvolveResult", "motherCard", sc.camera, 1f, 1f, false, false);
		yield return Coroutines.Run(sc.PlayAnimation("LOTR_Evlove", 0f, null, 1f));
	}

	private IEnumerator PlayerResultAnim(SceneController sc)
	{
		if(resultData == null)
		{
			//异常情况，没有办法  出错就退了算啦
			yield break;
		}
		
		yield return new WaitForSeconds(2.5f);	
		SoundHelper.PlaySFX("SFX/Piece/Evolve", 1);
		yield return new WaitForSeconds(0.5f);	
		
        // newCard is linked to the same FigureAnim point that showed fatherCard.
        BattleFigure.Link(sc.GetMountPoint("FigureAnim"), "DataStoreEvolveResult", "newCard", sc.camera, 1f, 1f, true, false);

		yield return new WaitForSeconds(1.2f);	
        GameState.GotoState("evolveResult", resultData, false);
	}
	
}
