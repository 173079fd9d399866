/*
 * Positions and stretches an arrow node so it runs from the center of one UI node to the center of
 * another, recomputed every frame. Source and target are colon-separated paths: the first segment
 * is looked up through the screens manager and each later segment as a child. Lookups retry each
 * frame until found and are then cached. The hand child turns 180 degrees when the arrow points
 * left.
 */
using UnityEngine;

using ZENLANIX.UI;
using ZENLANIX;

public class UIFTEDragArrow : MonoBehaviour
{
	UINode selfNode_;
	UINode hand_;
	
	void Start()
	{
		selfNode_ = GetComponent<UINode>();
		hand_ = selfNode_.GetUINode("ID_Hand");
		// Calling Update here places the arrow before its first rendered frame.
		Update();
	}
	
	string fromID_;
	public string fromID{
		get{
			return fromID_;
		}
		set{
			fromID_ = value;
			FindFrom();
		}
	}
	UINode fromNode_;

	string targetID_;
	public string targetID{
		get{
			return targetID_;
		}
		set{
			targetID_ = value;
			FindTarget();
		}
	}
	UINode targetNode_;
	
	/// <summary>
	/// Example: "Screen:Panel:Btn" resolves Screen, then Panel inside it, then Btn. Resolution runs
	/// only while fromNode_ is null, so once a node is found it is kept even if fromID is set
	/// again.
	/// </summary>
	void FindFrom()
	{
		if(! string.IsNullOrEmpty(fromID_) && fromNode_ == null) 
		{
			string[] uis = fromID_.Split(':');
			fromNode_ = Facade.Instance.screensManager.GetUINode(uis[0]);
			for(int i=1; i< uis.Length;++i)
			{
				if(fromNode_ != null)
				{
					fromNode_ = fromNode_.GetUINode(uis[i]);
				}
			}
		}
	}
	
	void FindTarget()
	{
		if(! string.IsNullOrEmpty(targetID_) && targetNode_ == null) 
		{
			string[] uis = targetID_.Split(':');
			targetNode_ = Facade.Instance.screensManager.GetUINode(uis[0]);
			for(int i=1; i< uis.Length;++i)
			{
				if(targetNode_ != null)
				{
					targetNode_ = targetNode_.GetUINode(uis[i]);
				}
			}
		}
	}
	
	void Update()
	{
		if(selfNode_ == null) return;
		
		FindFrom();
		FindTarget();
		
		if(targetNode_ == null || fromNode_ == null) return;
		
		// Both centers are converted into the parent's UI space, so position, size and rotation
		// share one coordinate system.
		Vector3 world = fromNode_.UIToWorldPoint(Vector2.zero, UIMath.Center);
		Vector2 from = selfNode_.parent.WorldToUIPoint(world);
		Vector3 worldTo = targetNode_.UIToWorldPoint(Vector2.zero, UIMath.Center);
		Vector2 to = selfNode_.parent.WorldToUIPoint(worldTo);
		
		selfNode_.position = from;
		Vector2 arrowSize = selfNode_.size;
		// Example: from (0,0) to (30,40) gives width 50 and rotation atan2(40,30), about 53.13
		// degrees. From (0,0) to (-10,0) gives rotation 180 and flips the hand to 180.
		Vector2 forward = to - from;
		arrowSize.x =forward.magnitude;
		selfNode_.size = arrowSize;
		selfNode_.rotation = Mathf.Atan2(forward.y, forward.x) * Mathf.Rad2Deg;
		
		if(forward.x<0)
		{
			hand_.rotation = 180.0f;
		}else{
			hand_.rotation = 0.0f;
		}		
	}
}
