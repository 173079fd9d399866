/*
 * Static state that shows one background screen: OnEnter sends the string form of data to the
 * ID_BackGround node and pushes the screen into the background group, and OnLeave clears that
 * whole group.
 */
using ZENLANIX.State;
using ZENLANIX.UI;

public class GameStateBackground : ZENLANIX.State.GameState {
	public const string StateName = "Background";

	public override string id {
		get { return StateName; }
	}
	
	public override bool IsStatic {
		get { return true; }
	}
    
	public override void Initialize()
    {
    }
	
	protected override void OnEnter(object data)
    {
		UIScreen screen = CreateScreen("background");
		UINode bg = screen.GetUINode("ID_BackGround");
		// data must be non-null here, since ToString is called on it.
		bg.SetData(data.ToString());
		PushScreen(screen, UIManager.ScreenGroup_Background);
	}
	
	protected override void OnLeave()
    {
		ClearScreenGroup(UIManager.ScreenGroup_Background);
	}
}
