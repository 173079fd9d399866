/*
 * Story slideshow. Each click either completes the text still being typed by a UIPrintWriter or
 * advances to the next of three story entries. Advancing switches the text and background and
 * plays a scroll sound, and after the last entry the state goes to "FactionSelect". OnEnter resets
 * currIndex and attaches the writer, and OnShow then displays the current step, so the writer must
 * exist before OnShow runs.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.Net;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;

using MessageHandler = ZENLANIX.Action<ZENLANIX.Net.Response>;

public class GameStateStoryBoard : GameState {
	private class StoryInfo
	{
		public string stringID;
		public string bg;
		public StoryInfo (string stringKey,string bgname)
		{
			stringID = stringKey;
			bg = bgname;
		}
	}
	
	/// <summary>
	/// The array order is the play order, and its length decides when the board ends.
	/// </summary>
	private StoryInfo[] stories = new StoryInfo[]{
		new StoryInfo ("faction1.story1","Art/FTE/bg/01"),
		new StoryInfo ("faction1.story2","Art/FTE/bg/02"),
		new StoryInfo ("faction1.story3","Art/FTE/bg/03"),
	};
	
	private int currIndex = 0;
	private UINode storyText;
	private UIPrintWriter storyPinter;
	public const string StateName = "StoryBoard";
	
	public override string id {
		get{
			return StateName;
		}
	}
	
	public virtual bool IsStatic {
		get{
			return false;
		}
	}
	
	public override void Initialize(){
		
	}
	
	public override void Dispose(){
		base.Dispose();
	}
	
	public override bool OnNetEvent(string id, JToken data){
		return false;
	}
	
	protected override void OnEnter(object data){
		// Forces the shared loading progress to full, with smoothing 0.1, as the board starts.
		GameStateLoading.progress = 1f;
		GameStateLoading.smooth = 0.1f;
		UIScreen screen = CreateScreen(id);
		PushScreen(screen);
		// The whole screen is made clickable, so a click anywhere reaches OnClick.
		screen.click = true;
		UIEventListener.Get(screen.gameObject).onClick = OnClick;
		storyText = screen.GetUINode("ID_StoryString");
		storyPinter = storyText.gameObject.AddComponent<UIPrintWriter>();
		currIndex = 0;
		SoundHelper.PlayBG("MUS/FTE", true, 1);
	}
	
	protected override void OnLeave(){
		PopScreen();
	}
	
	protected override void OnShow()
	{
		UpdateStep();
	}
	
	/// <summary>
	/// Example with three entries: a click while typing only finishes the text. A click at index 2
	/// after the text is done makes currIndex 3, which is at least 3, so the state goes to
	/// "FactionSelect".
	/// </summary>
	void OnClick(GameObject obj)
	{
		if(!storyPinter.IsFinished())
		{
			storyPinter.Finish();
			return;
		}
		currIndex ++;
		if(currIndex >= stories.Length)
		{
			GotoState("FactionSelect");
			return;
		}
		
		UpdateStep();
	}
	void UpdateStep()
	{
		storyPinter.SetText(StringUtil.GetString(stories[currIndex].stringID));
		SoundHelper.PlaySFX("SFX/FTE/Scroll");
		ActiveState("Background", stories[currIndex].bg);
	}
}
