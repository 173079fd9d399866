/*
 * Tutorial focus frame that locks onto a target UI node. It resolves the target from a colon path,
 * sizes and centers itself over it with a border, and shows a left or right arrow. It also moves
 * the highlighted node's layer toward the frame's and forwards the pointer events it receives to
 * the target through SendMessage. Click forwarding is wrapped between Event_Click and
 * Event_Post_Logic emissions, and OnDestroy restores the highlighted node's original layer.
 */
using UnityEngine;

using ZENLANIX.UI;
using ZENLANIX;

public class UINodeLockTarget : MonoBehaviour
{
	public const string Event_Click = "Event_Click";
	public const string Event_Post_Logic = "Event_Post_Logic";
	
	UINode selfNode_;
	UINode arrowL;
	UINode arrowR;
	
	public ZENLANIX.EventEmitter emmitter = new ZENLANIX.EventEmitter();

	void Awake()
	{
		selfNode_ = GetComponent<UINode>();
		arrowL = selfNode_.GetUINode("ID_ArrowL");
		arrowR = selfNode_.GetUINode("ID_ArrowR");
		// Everything starts hidden until Update finds an active target.
		selfNode_.enabled = false;
		arrowL.enabled = false;
		arrowR.enabled = false;
	}

	void OnDestroy()
	{
		if(hightlightNode != null)
		{
			hightlightNode.layer = originLayer;
		}
	}

	string targetID_;
	UINode targetNode_;
	public UINode targetNode{
		get{
			return targetNode_;
		}
		set{
			targetNode_ = value;
		}
	}
	public string targetID{
		get{
			return targetID_;
		}
		set{
			targetID_ = value;
			FindTarget();
		}
	}

	/// <summary>
	/// -1 shows the left arrow and 1 shows the right; any other value shows neither.
	/// </summary>
	int arrowPos_ = -1;
	public int arrowPos{
		set{
			arrowPos_ = value;
		}
	}

	Vector2 sizeOffset_ = Vector2.zero;
	public Vector2 sizeOffset{
		set{
			sizeOffset_ = value;
		}
	}

	/// <summary>
	/// Added to the target's frame size: a 100x40 target with zero offset gives a 150x90 frame.
	/// </summary>
	Vector2 borderSize = new Vector2(50,50);

	public bool highlightParent = false;

	UINode hightlightNode = null;

	public bool enableClick = true;

	public bool draglist = true;

	int originLayer = 1;

	/// <summary>
	/// Runs only while targetNode is null. With draglist false, eventHandler is cleared on the node
	/// found by the first path segment, before the loop descends to children.
	/// </summary>
	void FindTarget()
	{
		if(! string.IsNullOrEmpty(targetID_) && targetNode == null) 
		{
			string[] uis = targetID_.Split(':');
			targetNode = Facade.Instance.screensManager.GetUINode(uis[0]);
			if(!draglist && null != targetNode)
			{	//修改为点击任意材料都可添加到combine list中
				targetNode.eventHandler = null;
			}
			for(int i=1; i< uis.Length;++i)
			{
				if(targetNode != null)
				{
					targetNode = targetNode.GetUINode(uis[i]);
				}
			}
		}
	}

	void Update()
	{
		if(selfNode_ == null) return;
		
		FindTarget();

		// A missing or inactive target hides the frame and skips all layer and layout work for
		// that frame.
		if(targetNode == null || !targetNode.gameObject.activeInHierarchy) {
			selfNode_.enabled = false;
			return;
		}else{
			selfNode_.enabled = true;
			arrowL.enabled = arrowPos_ == -1;
			arrowR.enabled = arrowPos_ == 1;
		}
		
		//!! tricky
		if(hightlightNode == null)
		{
			// The original layer is recorded only once, for the first node highlighted, so
			// OnDestroy has a value to restore. With highlightParent set, the highlighted node
			// then follows the target's current parent every frame.
			hightlightNode = highlightParent ? targetNode.parent : targetNode;
			originLayer = hightlightNode.layer;
		}
		if(highlightParent)
		{
			hightlightNode = targetNode.parent;
		}
		// Example: frame frameLayer 10 and parent frameLayer 5 set the layer to 10 - 5 - 1 = 4. It
		// is set only when frameLayer is not already one below the frame's.
		if(hightlightNode.frameLayer != selfNode_.frameLayer - 1)
		{
			hightlightNode.layer = selfNode_.frameLayer - hightlightNode.parent.frameLayer -1;
		}

		Vector2 borderedSize = targetNode.frameSize;
		selfNode_.SetTargetSize(borderedSize + borderSize + sizeOffset_);
		Vector3 center = targetNode.UIToWorldPoint(Vector2.zero, UIMath.Center);
		selfNode_.position = selfNode_.parent.WorldToUIPoint(center);
		
	}

	/// <summary>
	/// DontRequireReceiver keeps targets without a matching handler from raising an error. Unlike
	/// OnClick, this forwarding ignores enableClick.
	/// </summary>
	protected void OnPress(bool pressed) {
		if(targetNode != null) {
			targetNode.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Event_Click fires before the target handles the click and Event_Post_Logic after, so
	/// listeners can act on either side. enableClick false blocks only this forwarding.
	/// </summary>
	protected void OnClick() {
		if(targetNode != null && enableClick) {
			emmitter.Emit(Event_Click);
			targetNode.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
			emmitter.Emit(Event_Post_Logic);
		}
	}

	protected void OnDoubleClick() {
		if(targetNode != null) {
			targetNode.SendMessage("OnDoubleClick", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected void OnSelect(bool selected) {
		if(targetNode != null) {
			targetNode.SendMessage("OnSelect", selected, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected void OnDrag(Vector2 delta) {
		if(targetNode != null) {
			targetNode.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected void OnDrop(GameObject go) {
		if(targetNode != null) {
			targetNode.SendMessage("OnDrop", go, SendMessageOptions.DontRequireReceiver);
		}
	}
}
