// Stand-in for the native Android chat bar plugin (an input bar drawn by the OS over the game):
// a desktop build has no native chat bar, so the calls do nothing.
using ValnoVia.Core;

public static class KChatBarMgr {
	public static bool DefaultToggle;

	public static void setAcitionHandler(IActionHandler h) {
	}

	public static void setChatType(string type) {
	}

	public static void showChatBar(bool toggled) {
	}

	public static void closeChatBar() {
	}

	public static void tweenToToggle(bool toggled, int duration) {
	}

	public static void setInputEnable(bool enable) {
	}

	public static void SetHint(string hint) {
	}

	public static void SetMaxChars(int max) {
	}

	public static void setHideKeyBoardWhileTouchOut(bool hide) {
	}

	public static void setSize(int width, int height) {
	}

	public static void setSendButtonText(string text) {
	}
}
