/*
 * Static state showing a loading bar. Other code sets the static progress, clamped to 0..1. Each
 * OnUpdate eases progressAnim_ toward it with SmoothDamp and shows the result as a rounded
 * percent. When the shown percent reaches 100 the state disables itself and isLoadingShow turns
 * false, which emits "OnLoading".
 */
using UnityEngine;
using ZENLANIX.State;
using ZENLANIX.UI;

public class GameStateLoading : ZENLANIX.State.GameState {
	public const string StateName = "loading";

	public static float smooth_ = 1;

    private static bool _isLoadingShow = false;

    public static bool isLoadingShow
    {
        get
        {
            return _isLoadingShow;
        }
        // "OnLoading" is emitted only when the value changes, so repeated sets send nothing.
        protected set
        {
            if (_isLoadingShow != value)
            {
                _isLoadingShow = value;
                ZENLANIX.Facade.Instance.emitter.Emit<bool>("OnLoading", value);
            }
        }
    }

	private UIScreen uiLoading;
	public static float progress_ = 0.0f;
    public static float progressAnim_ = 0.0f;

	public static float progress
	{
		get { return progress_; }
		set { progress_ = Mathf.Clamp01(value); }
	}

	public static float smooth
	{
		get { return smooth_; }
		set { smooth_ = value; }
	}

    public static void Reset()//清空。。。
    {
		progress_ = 0.0f;
        progressAnim_ = 0.0f;
    }

	public override string id {
		get { return StateName; }
	}
	
	public override bool IsStatic {
		get { return true; }
	}

	public override void Initialize() {
	}

	public override bool OnNetEvent(string id, Newtonsoft.Json.Linq.JToken data)
    {
		return false;
	}

	protected override void OnEnter(object data) {
        isLoadingShow = true;
		uiLoading = CreateScreen(StateName);

		PushScreen(uiLoading, (int)ScreenGroupEnum.Loading);
		UINode bgNode = uiLoading.GetUINode("ID_BG");

		bgNode.SetData("Loading/common_bg_loading");
		UINode languageId = uiLoading.GetUINode ("language_id");
		languageId.SetData (AppMgr.GetAppLang ());

		UITextureAdapter textureAdapter = bgNode.gameObject.AddComponent<UITextureAdapter>();
		textureAdapter.widget = bgNode as UIWidget;
		textureAdapter.Applay();
		UpdateProgress();
	}

	protected override void OnLeave() {
		UINode bgNode = uiLoading.GetUINode("ID_BG");

		if (bgNode != null)
		{
			ZENLANIX.Debug.Log("======Loading size:{0}*{1}", bgNode.size.x, bgNode.size.y);
		}

		uiLoading = null;
		ClearScreenGroup((int)ScreenGroupEnum.Loading);

		// Only the target is cleared here; Reset also clears the animated value.
		progress_ = 0f;
	}

	public override void OnUpdate()
	{
        // Easing runs even when the screen is hidden; speed_ keeps the SmoothDamp velocity between
        // frames, and 0.5 is the smoothing time in seconds.
        progressAnim_ = Mathf.SmoothDamp(progressAnim_, progress_, ref speed_, 0.5f); //减速到进度目标的动画
		progressAnim_ = Mathf.Clamp01(progressAnim_);

		if (!isShow || uiLoading == null)
		{
			return;
		}
		UpdateProgress ();
	}

    float speed_ = 0f;

	protected void UpdateProgress() {
		UINode progress = uiLoading.GetUINode("ID_Progress");
		UINode progressText = uiLoading.GetUINode("ID_ProgressText");
		// Example: an eased value of 0.996 gives 99.6, rounded to 100, which ends loading before
		// the value itself reaches 1.
		int num = Mathf.RoundToInt(progressAnim_ * 100);

		progress.SetData(progressAnim_);
		progressText.SetData(num.ToString() + "%");

		if (num >= 100) {
			DisableState (StateName);
            isLoadingShow = false;
		}
	}
}
