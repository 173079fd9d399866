/*
 * Shows a waiting screen while connections are outstanding, counting "OnConnecting" events: true
 * adds one and pushes the screen unless this state is on top, false subtracts one, floored at
 * zero, and clears the Waiting group once the count is zero.
 */
using UnityEngine;
using ZENLANIX.State;
using ZENLANIX.UI;


public class GameStateConnecting : ZENLANIX.State.GameState {
	public const string StateName = "connecting";
	private int mRefCount = 0;

	public override string id { get { return StateName; } }

	public override bool IsStatic {
		get { return true; }
	}

	public override void Initialize() {
		ZENLANIX.Facade.Instance.emitter.On<bool>("OnConnecting", OnConnecting);
	}

	private void OnConnecting(bool connect) {
		if (connect) {
			mRefCount++;
			if (GetTopStateName() != StateName) {
				PushScreen(CreateScreen(StateName), (int)ScreenGroupEnum.Waiting);
			}
		} else {
			mRefCount--;
			if (mRefCount < 0) { mRefCount = 0; }
			if(mRefCount == 0) {
				ClearScreenGroup((int)ScreenGroupEnum.Waiting);
			}
		}
	}
}
