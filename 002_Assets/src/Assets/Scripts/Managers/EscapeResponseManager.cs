/*
 * Routes the Escape key, or a one-frame request through frameEscape, to the highest-priority
 * registered GameObject by SendMessage. Register and unregister calls lazily find or create one
 * instance, which is kept across scene loads. Entries stay sorted by descending priority, and the
 * layer of the owning UIScreen is added to each priority so screens on higher layers answer first.
 * With nothing registered and "chrome" on top of the state stack, a confirm dialog offers to quit.
 */
using UnityEngine;
using System.Collections.Generic;

using ZENLANIX.State;

public class EscapeResponseManager : MonoBehaviour {

	/// <summary>
	/// Follows OnEnable/OnDisable so UnRegisterResponse can return early, without creating an
	/// instance, while the component is disabled.
	/// </summary>
	private static bool isActive_ = false;

    /// <summary>
    /// Other code can set this to act as one Escape press; Update clears it when it handles it, and
    /// also while FTE is active.
    /// </summary>
    public static bool frameEscape = false;

	class Response
	{
		private int priority_;

		public GameObject gameObject;
		public string functionName;

		public Response(int p)
		{
			priority_ = p;
		}

		public int priority
		{
			get { return priority_; }
		}
	}

	private List<Response> responseList_ = new List<Response>();

	private static EscapeResponseManager instance_ = null;
	
	/// <summary>
	/// An existing component in the scene is reused before a new GameObject is created for it.
	/// </summary>
	public static void CreateInstance()
	{
		if (instance_ == null) {
			instance_ = FindObjectOfType(typeof(EscapeResponseManager)) as EscapeResponseManager;
			if (instance_ == null) {
				GameObject go = new GameObject("EscapeResponse");
				DontDestroyOnLoad(go);
				instance_ = go.AddComponent<EscapeResponseManager>();
			}	
		}
	}

	public void OnEnable()
	{
		isActive_ = true;
	}

	public void OnDisable()
	{
		isActive_ = false;
	}

	/// <summary>
	/// Example: priority 1 on a button inside a screen whose layer is 10 is stored as 11.
	/// </summary>
	public static void RegisterResponse(GameObject obj, string fName, int priority = 0)
	{
		CreateInstance();

		ZENLANIX.UI.UIScreen screen = obj.GetComponentInParent<ZENLANIX.UI.UIScreen>();
		if(screen != null)
		{
			priority += screen.layer;
		}
		instance_.AddResponse(obj, fName, priority);
	}

	public static void UnRegisterResponse(GameObject obj)
	{
		if(!isActive_)
		{
			return;
		}
		
		CreateInstance();
		instance_.DelResponse(obj);
	}


	/// <summary>
	/// Higher priority sorts first, so index 0 is the responder; List.Sort does not keep any order
	/// among equal priorities.
	/// </summary>
	private static System.Comparison<Response> descendingPriority = (x, y) => {
		return x.priority > y.priority ? -1 : x.priority < y.priority ? 1 : 0;
	};

	private void AddResponse(GameObject obj, string fName, int priority = 0)
	{
		// Each GameObject may be registered once; a repeat keeps the first priority and function
		// name and only logs a warning.
		Response response = responseList_.Find(e => e.gameObject == obj);
		if(response != null)
		{
			ZENLANIX.Debug.LogWarning("Repeate Register response to Escape");
			return;
		}

		response = new Response(priority);
		response.gameObject = obj;
		response.functionName = fName;

		responseList_.Add(response);
		responseList_.Sort(descendingPriority);
	}

	private void DelResponse(GameObject obj)
	{
		// Removes every entry for obj; an unknown obj changes nothing.
		responseList_.RemoveAll(e => e.gameObject == obj);
		responseList_.Sort(descendingPriority);
	}
	
	public void Update()
	{
        // While FTE runs, Escape is ignored and any pending frameEscape is dropped.
        if (GameStateFTE.IsInFte)
        {
            frameEscape = false;
            return;
        }

		if(Input.GetKeyUp(KeyCode.Escape) || frameEscape)
		{
            frameEscape = false;
            if (responseList_.Count > 0)
            {
                // Only the top entry is notified; DontRequireReceiver lets a missing method pass
                // silently.
                Response response = responseList_[0];
                if (response != null && response.gameObject != null)
                {
                    response.gameObject.SendMessage(response.functionName, SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                ZENLANIX.State.GameStateManager gs = ZENLANIX.Facade.Instance.stateManager;
                // No responder: on the "chrome" state the player is asked whether to quit, and
                // Application.Quit runs only on a yes.
                if (gs != null && !string.IsNullOrEmpty(gs.GetTopStateName()) 
                    && gs.GetTopStateName().Equals("chrome"))
                {
                    string desc = StringUtil.GetString("common.restartGame");
                    ConfirmDialogeData dialoge = new ConfirmDialogeData(
                        desc, "Tip", ConfirmDialogeData.ButtonFlag.Both,
                        (yes) => { if (yes) Application.Quit(); });

                    gs.PushState(GameStateConfirmDialoge.StateName, dialoge);
                }
                else
                {
                    ZENLANIX.Debug.Log("Detected no response back key!!!!!!!!!!!!!!!");
                }
            }
        }
	}
}
