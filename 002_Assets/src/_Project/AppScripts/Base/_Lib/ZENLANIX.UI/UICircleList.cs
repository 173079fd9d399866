/*
 * Places count_ list items evenly around an ellipse that fills the frame, rotated by focus in
 * radians, which dragging changes. Each item's scale shrinks with its angular distance from
 * origin, and its layer follows its vertical position, scaled by depthRange. Items are created
 * through UIListBase in Awake, in OnEnable in edit mode, in the count setter, and when
 * CHANGED_FULL is flagged. UpdateRender repositions every item on each call and relinks items to a
 * UIDataListLink after count, full or link changes. The link classes feed data-store values to
 * nodes: UIGeneralCallbackLink runs a delegate, UIGeneralGroupLink fills named child nodes from
 * sub-paths, and UIGeneralListLink gives each list item a group link for its indexed path.
 */
using System.Collections.Generic;
using UnityEngine;
using ZENLANIX.UI;


[ExecuteInEditMode]
public class UICircleList : UIListBase
{
	/// <summary>
	/// Change flags 2^20, 2^21 and 2^22, kept as separate bits so IsChanged can test several at
	/// once.
	/// </summary>
	private const uint CHANGED_FULL = 1048576u;
	private const uint CHANGED_COUNT = 2097152u;
	private const uint CHANGED_LINK = 4194304u;

	/// <summary>
	/// Ring rotation in radians, kept in [0, 2π) by the focus setter.
	/// </summary>
	private float focus_ = 0.0f;

	[HideInInspector]
	[SerializeField]
	private float origin_ = Mathf.PI * 0.5f;

	[HideInInspector]
	[SerializeField]
	private float depthRange_ = 5;

	[HideInInspector]
	[SerializeField]
	private float originScale_ = 1.5f;

	[HideInInspector]
	[SerializeField]
	private float gradient_ = 0.3f;

	[ExposeProperty("30_DebugInfo", 0)]
	public override int count
	{
		get
		{
			return count_;
		}
		set
		{
			// Negative counts become 0. Items whose key falls outside [0, value) are destroyed,
			// and new items take index actives_.Count. With keys 0..2, growing to 5 creates 3 and
			// 4.
			value = Mathf.Max(0, value);
			if (count_ != value)
			{
				List<int> removeList = new List<int>();
				foreach (KeyValuePair<int, UINode> i in actives_)
				{
					if (i.Key < 0 || i.Key >= value)
					{
						removeList.Add(i.Key);
					}
				}
				foreach (int i in removeList)
				{
					DestroyItemObject(i);
				}
				if (itemPrefab_ != null)
				{
					while (actives_.Count < value)
					{
						CreateItemObject(actives_.Count);
					}
				}
				count_ = value;
				SetChanged(CHANGED_COUNT);
			}
		}
	}

	[ExposeProperty("22_Circle list info", 0)]
	public float origin
	{
		get {return origin_;}
		// Wraps into [0, 2π), e.g. -π/2 becomes 3π/2.
		set {origin_ = Mathf.Repeat(value, Mathf.PI * 2);}
	}

	[ExposeProperty("22_Circle list info", 1)]
	public float originScale
	{
		get {return originScale_;}
		set {
			originScale_ = value;
		}
	}
	
	[ExposeProperty("22_Circle list info", 2)]
	public float gradient
	{
		get {
			return gradient_;
		}
		set {
			if (gradient_ != value)
			{
				// Negative gradients are clamped to 0, so items never grow larger away from
				// origin.
				gradient_ = Mathf.Max(value, 0.0f);
			}
		}
	}

	[ExposeProperty("22_Circle list info", 3)]
	public float depthRange{
		get {return depthRange_;}
		set {depthRange_ = value;}
	}

	public float focus
	{
		get {
			return focus_;
		}
		set {
			focus_ = Mathf.Repeat(value, Mathf.PI * 2);
		}
	}

    public override void Awake()
    {
        // Rebuilds all items from scratch so count_ item objects exist before the first layout.
        ClearItemObject();
        for (int i = 0; i < count_; ++ i)
        {
            CreateItemObject(i);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (!Application.isPlaying)
        {
            for (int i = 0; i < count_; ++i)
            {
                CreateItemObject(i);
            }
        }
		click = true;
    }

    public override void OnDrag(Vector2 delta)
    {
        base.OnDrag(delta);
        delta /= UIScreen.PixelDensity;
        // Screen delta is turned into UI units. One item width of horizontal drag turns the ring
        // by 1 radian, and dragging right decreases focus.
        focus -= delta.x / itemPrefab_.size.x;
    }

    /// <summary>
    /// Example with count 4, originScale 1.5, gradient 0.3, depthRange 5 and origin π/2: the item
    /// at θ = π/2 gets scale 1.5 and layer 5, and the item at 3π/2 gets scale 1.5 − 2·0.3 = 0.9 and
    /// layer 0. actives_[i] must exist for every i below count_.
    /// </summary>
    private void UpdateItemPosition(){
        if (count_ <= 0)
        {
            return;
        }
		Vector2 size = frameSize * 0.5f;
		float posOffset = 2 * Mathf.PI / count_;
		for (int i = 0; i < count_; ++ i)
		{
			Vector2 pos = Vector2.zero;
			float theta = focus_ + i * posOffset;
			pos.x = size.x * Mathf.Cos(theta);
			pos.y = size.y * Mathf.Sin(theta);
			Vector2 center = UIMath.Center;
			center.Scale(frameSize_);
			pos += center;
			UINode child = actives_[i];
			child.position = pos;
			// Ranges from 0 at origin to 2 opposite it, so the smallest scale is originScale −
			// 2·gradient.
			float scale = 1 - Mathf.Cos(theta - origin_);
			float nowScale = originScale_ - scale * gradient_;
			child.scaleSize = new Vector2(nowScale, nowScale);
			// Uses the fixed top angle π/2 rather than origin, so depth depends only on vertical
			// position.
			float layerOffset = (Mathf.Cos(theta - Mathf.PI * 0.5f) + 1) * 0.5f;
			child.layer = Mathf.RoundToInt(layerOffset * depthRange_);
		}
    }

    public override void UpdateRender()
    {
        // Without a prefab no items can exist, so neither rebuilding nor layout runs.
        if (itemPrefab_ == null)
        {
            return;
        }
        if (IsChanged(CHANGED_FULL))
        {
            ClearItemObject();
            for (int i = 0; i < count_; ++i)
            {
                CreateItemObject(i);
            }
        }
        UpdateItemPosition();
		// Relinking happens after positioning and only when one of the three flags is set, not on
		// every render.
		if (IsChanged(CHANGED_COUNT, CHANGED_FULL, CHANGED_LINK))
        {
            UIDataListLink link = GetComponent<UIDataListLink>();
            if (link != null)
            {
                foreach (KeyValuePair<int, UINode> i in actives_)
                {
                    link.LinkListItem(i.Value, i.Key);
                }
            }
        }
    }
}

namespace ZENLANIX.UI
{
    /// <summary>
    /// Ignores the changed data itself and only invokes the stored callback, if one is set.
    /// </summary>
    public class UIGeneralCallbackLink : UIDataLink
    {
        private UINode node_;
        private Action fun_;

        public override void OnDataChanged(object data)
        {
            if (null != fun_)
            {
                fun_();
            }
        }

        /// <summary>
        /// Reuses a link already on the node, so linking the same node twice replaces the path and
        /// callback instead of stacking components.
        /// </summary>
        public static UIGeneralCallbackLink Link(UINode go, string dsID, string path, Action fun=null)
        {
            UIGeneralCallbackLink link = go.GetComponent<UIGeneralCallbackLink>();
            if (link == null)
            {
                link = go.gameObject.AddComponent<UIGeneralCallbackLink>();
            }
            link.dataStoreID = dsID;
            link.dataPath = path;
            link.fun_ = fun;
            link.Sync();
            return link;
        }
    }

    // for multi link at one UINode
    public class UIGeneralGroupLink : UIDataLink
    {
        public class EventInfo
        {
            public string eventName;
            public object callback;
            public string subDataPath;
            public EventInfo(string en, object cb, string path)
            {
                eventName = en;
                callback = cb;
                subDataPath = path;
            }
        }

        protected UINode node_;
        /// <summary>
        /// Key is a child node ID, and the value is a sub-path appended to dataPath.
        /// </summary>
        protected Dictionary<string, string> links_ = new Dictionary<string, string>(); // UINodeID->DataStorePath
        /// <summary>
        /// Filled by AddEventLink; OnDataChanged does not read it.
        /// </summary>
        protected Dictionary<string, EventInfo> eventLinks_ = new Dictionary<string, EventInfo>();

        public void AddSubLink(string nodeID, string subDataPath)
        {
            links_[nodeID] = subDataPath;
        }

        public void DelSubLink(string nodeID)
        {
            if (links_.ContainsKey(nodeID))
            {
                links_.Remove(nodeID);
            }
        }

        /// <summary>
        /// Replaces the whole table with a copy, so later changes to the source dictionary do not
        /// reach this link.
        /// </summary>
        public void SetSubLink(Dictionary<string, string> link)
        {
            links_.Clear();
            foreach (var item in link)
            {
                links_.Add(item.Key, item.Value);
            }
        }

        public void AddEventLink(string nodeID, string eventName, object cb, string subDataPath)
        {
            eventLinks_[nodeID] = new EventInfo(eventName, cb, subDataPath);
        }

        /// <summary>
        /// Example with dataPath "items[2]": sub-path "name" reads "items[2].name", "[0]" reads
        /// "items[2][0]", and an empty one reads "items[2]". Child IDs not found under the node are
        /// skipped.
        /// </summary>
        public override void OnDataChanged(DS.DataStore ds)
        {
            if (node_ == null)
            {
                node_ = gameObject.GetComponent<UINode>();
            }
            if (node_ == null)
            {
                return;
            }
            foreach (var item in links_)
            {
                UINode subNode = node_.GetUINode(item.Key);
                if (subNode != null)
                {
                    string subDataPath = dataPath;
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        if (item.Value.IndexOf('[') == 0)
                        {
                            subDataPath += item.Value;
                        }
                        else
                        {
                            subDataPath += '.' + item.Value;
                        }
                    }
                    object val = ds.GetValue(subDataPath);
                    subNode.SetData(val);
                }
            }
        }

        /// <summary>
        /// Unlike the other Link helpers this does not sync, so callers set sub-links first and
        /// then call Sync, as LinkListItem does.
        /// </summary>
        public static UIGeneralGroupLink Link(UINode go, string dsID, string path)
        {
            UIGeneralGroupLink link = go.GetComponent<UIGeneralGroupLink>();
            if (link == null)
            {
                link = go.gameObject.AddComponent<UIGeneralGroupLink>();
            }
            link.dataStoreID = dsID;
            link.dataPath = path;
            return link;
        }
    }

    // generral vo link
    public class UIGeneralListLink : UIDataListLink
    {
        protected UINode node_;
        protected Dictionary<string, string> links_ = new Dictionary<string, string>(); // UINodeID->DataStorePath

        public void AddSubLink(string nodeID, string subDataPath)
        {
            links_[nodeID] = subDataPath;
        }

        public void DelSubLink(string nodeID)
        {
            if (links_.ContainsKey(nodeID))
            {
                links_.Remove(nodeID);
            }
        }

        public void Clear()
        {
            links_.Clear();
        }

        public override void OnDataChanged(DS.DataStore ds)
        {
            if (node_ == null)
            {
                node_ = gameObject.GetComponent<UINode>();
            }
            if (node_ == null)
            {
                return;
            }
            // Hands the whole value at dataPath to this node; the sub-link table is used only for
            // list items.
            node_.SetData(ds.GetValue(dataPath));
        }

        public override void LinkListItem(UINode go, int index)
        {
            // For index 3 and dataPath "list" the item is bound to "list[3]". It receives a copy
            // of the current sub-link table and shares this link's actions, then syncs.
            UIGeneralGroupLink link = UIGeneralGroupLink.Link(go, dataStoreID, dataPath+ '[' + index + ']');
            link.SetSubLink(links_);
			link.actions = actions;
            link.Sync();
        }

        public static UIGeneralListLink Link(UINode go, string dsID, string path)
        {
            UIGeneralListLink link = go.GetComponent<UIGeneralListLink>();
            if (link == null)
            {
                link = go.gameObject.AddComponent<UIGeneralListLink>();
            }
            link.dataStoreID = dsID;
            link.dataPath = path;
            link.Sync();
            return link;
        }
    }

}
