/*
 * Base component for a tree of UI nodes, laid out in pixels with y pointing down. Each node
 * resolves its size, position, layer, color, effect, clip region and click collider from its own
 * settings combined with its parent's resolved values. Setters record what changed as bits in a
 * dirty mask. UpdateNode runs the resolve steps in a fixed order, passes the node's mask to every
 * child through UpdateChildren, and clears the mask at the end. UpdateTree rebuilds parent links
 * at runtime from the GameObject hierarchy, and input callbacks are forwarded by SendMessage to an
 * optional event handler node.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZENLANIX;

namespace ZENLANIX.UI
{
    /// <summary>
    /// Runs Awake, OnEnable, Update and the other callbacks in the editor as well, not only in play
    /// mode.
    /// </summary>
    [ExecuteInEditMode]
    public abstract class UINode : MonoBehaviour
    {
        /// <summary>
        /// These are bits of the changed_ mask; combine them with | and test them with IsChanged,
        /// e.g. FlagSize | FlagClip = 0x11.
        /// </summary>
        public const uint FlagSize      = 1 << 0;   // change size
        public const uint FlagPosition  = 1 << 1;   // change position
        public const uint FlagLayer     = 1 << 2;   // change layer
        public const uint FlagColor     = 1 << 3;   // change color
        public const uint FlagClip      = 1 << 4;
        public const uint FlagPivot     = 1 << 5;   // change anchor
        public const uint FlagEffect    = 1 << 6;   // change effect
        public const uint FlagClick     = 1 << 7;   // change click collider

        public const uint FlagSizePosition  = FlagSize | FlagPosition;
        public const uint FlagSizePositionLayer = FlagSize | FlagPosition | FlagLayer;

        /// <summary>
        /// GetUINode searches by this key; it need not be unique, and the first match wins.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        protected string    id_;
        /// <summary>
        /// This is the palette of named colors that colorName is resolved against.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected UISetting setting_ = null;
        /// <summary>
        /// Not serialized; UpdateTree rebuilds it on Start and OnEnable through the parent setter,
        /// which also keeps children_ in step.
        /// </summary>
        [System.NonSerialized]
        protected UINode parent_ = null;
        [System.NonSerialized]
        protected List<UINode> children_ = new List<UINode>();
        
        // Size & Position
        [HideInInspector]
        [SerializeField]
        protected Vector2   position_ = Vector2.zero;
        /// <summary>
        /// A fraction of the parent's resolved size, measured from the parent's pivot; the parent's
        /// ApplyPoint adds it to position_, which is in pixels.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected Vector2   unifiedPosition_ = Vector2.zero;
        /// <summary>
        /// Resolved pixel position relative to the parent, recomputed by UpdatePosition.
        /// </summary>
        protected Vector2   framePosition_ = Vector3.zero;
        
        [HideInInspector]
        [SerializeField]
        protected Vector2   size_ = Vector2.one;
        /// <summary>
        /// A fraction of the parent's resolved size added to size_; zero means size_ alone decides.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        protected Vector2   unifiedSize_ = Vector2.zero;
        [SerializeField]
        [HideInInspector]
        protected float     rotation_ = 0f;
        // scale the size
        [SerializeField]
        [HideInInspector]
        protected Vector2   scaleSize_ = Vector2.one;
        /// <summary>
        /// Resolved size in pixels; frameScaleSize_ is the product of scaleSize_ down the parent
        /// chain.
        /// </summary>
        protected Vector2   frameSize_ = Vector2.zero;
        protected Vector2   frameScaleSize_ = Vector2.one;
        
        // Layer & Color
        [HideInInspector]
        [SerializeField]
        protected int       layer_ = 1;
        /// <summary>
        /// Accumulated layer: the node's own layer_ plus the parent's frameLayer_.
        /// </summary>
        protected int       frameLayer_ = 0;
        [HideInInspector]
        [SerializeField]
        protected Color     color_ = Color.white;
        [SerializeField]
        [HideInInspector]
        protected string    colorName_;
        /// <summary>
        /// The node's own color multiplied by every ancestor's color.
        /// </summary>
        protected Color     frameColor_ = Color.white;
        
        // Clip
        [HideInInspector]
        [SerializeField]
        protected bool      clip_ = false;
        /// <summary>
        /// True when this node or an ancestor clips. clipRoot_ is the clip rectangle's world
        /// center, clipX_ and clipY_ are its world axes, and clipSize_ holds its half extents in
        /// units.
        /// </summary>
        protected bool      frameClip_ = false;
        private Vector4     clipRoot_;
        private Vector4     clipX_;
        private Vector4     clipY_;
        private Vector4     clipSize_;
        
        // Pivot
        [SerializeField]
        [HideInInspector]
        protected Vector2   pivot_ = Vector2.zero;
        [SerializeField]
        [HideInInspector]
        protected SpriteAlignment alignment_ = SpriteAlignment.TopLeft;
        
        // Interaction
        [HideInInspector]
        [SerializeField]
        protected bool      click_ = false;
        [SerializeField]
        [HideInInspector]
        protected Vector2   clickAreaScale_ = Vector2.one;

        /// <summary>
        /// The GameObject of this node receives forwarded input messages; null means input stops
        /// here.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private UINode eventHandler_ = null;
        /// <summary>
        /// Holds the last state passed to OnPress, so a held press can be released or handed over
        /// when the handler changes or the node is disabled.
        /// </summary>
        [System.NonSerialized]
        protected bool isPressed_ = false;

        /// <summary>
        /// Zero means inherit: in UpdateLayerColor, a nonzero frameEffect_ on the parent replaces
        /// this value.
        /// </summary>
        [SerializeField]
        protected int effect_ = 0;
        protected int frameEffect_ = 0;

        /// <summary>
        /// Starts fully set so the first UpdateNode resolves everything. It is cleared at the end
        /// of each UpdateNode, so setters called in between accumulate.
        /// </summary>
        protected uint       changed_ = uint.MaxValue;

        public int frameLayer
        {
            get { return frameLayer_;}
        }
        public static class Group { public const int screen = UIManager.ScreenGroup_GamePlay; public const int any = UIManager.ScreenGroup_Popup; }
        public GameObject cachedGameObject { get { return gameObject; } }
        /// <summary>
        /// ORs every argument into changed_; only UpdateNode removes flags.
        /// </summary>
        protected void SetChanged(params uint[] args)
        {
            foreach (uint flag in args)
            {
                changed_ |= flag;
            }
        }
        /// <summary>
        /// True when any of the given bits is set, e.g. IsChanged(FlagSize, FlagClip) is true if
        /// only FlagClip was marked.
        /// </summary>
        protected bool IsChanged(params uint[] args)
        {
            uint flags = 0;
            foreach (uint flag in args)
            {
                flags |= flag;
            }
            return (changed_ & flags) != 0;
        }

        #region Attribute

        [ExposeProperty("0_Identify and setting", 0, 0)]
        public string id
        {
            get { return id_;}
            set { id_ = value;}
        }

        [ExposeProperty("0_Identify and setting", 1, 0)]
        public UISetting setting
        {
            get { return setting_;}
            // Re-applies the stored color name against the new palette, so color follows it.
            set 
            {
                setting_ = value;
                colorName = colorName_;
            }
        }
        
        public UINode parent
        {
            get { return parent_;}
            // Moves the node between children_ lists and marks all flags, since every resolved
            // value depends on the parent. Assigning the current parent does nothing.
            set
            {
                if (parent_ != value)
                {
                    if (parent_ != null)
                    {
                        parent_.RemoveChild(this);
                    }
                    parent_ = value;
                    if (parent_ != null)
                    {
                        parent_.AddChild(this);
                    }
                    changed_ = uint.MaxValue;
                }
            }
        }

        public virtual Vector2 position
        {
            get { return position_;}
            set { if (position_ != value) {position_ = value; SetChanged(FlagPosition);}}
        }

        public virtual Vector2 unifiedPosition
        {
            get { return unifiedPosition_;}
            set { if (unifiedPosition_ != value) {unifiedPosition_ = value; SetChanged(FlagPosition);}}
        }

        public Vector2 framePosition
        {
            get { return framePosition_;}
        }
        public virtual Vector2 size
        {
            get { return size_;}
            set { if (size_ != value) {size_ = value; SetChanged(FlagSize);}}
        }
        public virtual Vector2 unifiedSize
        {
            get { return unifiedSize_;}
            set { if (unifiedSize_ != value) {unifiedSize_ = value; SetChanged(FlagSize);}}
        }

        public virtual Vector2 scaleSize
        {
            get { return scaleSize_;}
            set { if (scaleSize_ != value) {scaleSize_ = value; SetChanged(FlagSize);}}
        }
        public virtual Vector2 frameScaleSize
        {
            get { return frameScaleSize_;}
        }

        public Vector2 frameSize
        {
            get { return frameSize_;}
        }

        public virtual float rotation
        {
            get { return rotation_;}
            set { if (rotation_ != value) {rotation_ = value;SetChanged(FlagPosition);}}
        }

        public virtual int layer
        {
            get {return layer_;}
            // The comparison goes through the virtual getter, so an override of layer decides
            // whether the flag is raised.
            set { if (layer != value) {SetChanged(FlagLayer); layer_ = value; }}
        }

        public virtual string colorName
        {
            get { return colorName_;}
            // Does nothing while no setting is assigned, not even storing the name. With a
            // setting, a known name sets color and so raises FlagColor; an unknown name is still
            // stored and leaves color as it was.
            set 
            {
                if (setting_ != null)
                {
                    UISetting.UIColor c = setting_.GetUIColor(value);
                    if (c != null)
                    {
                        color = c.color;
                    }
                    colorName_ = value;
                }
            }
        }

        public virtual Color color
        {
            get { return color_;}
            set { if (color_ != value) {color_ = value; SetChanged(FlagColor);}}
        }

        public virtual int effect
        {
            get { return effect_;}
            set { if (effect_ != value) {effect_ = value; SetChanged(FlagEffect);}}
        }

        public virtual Vector2 pivot
        {
            get { return pivot_;}
            // Also marks position, because ApplyPoint and the collider center both subtract the
            // pivot.
            set { if (pivot_ != value) {pivot_ = value; SetChanged(FlagPosition); SetChanged(FlagPivot);}}
        }
        public virtual SpriteAlignment alignment
        {
            get { return alignment_;}
            // Preset alignments replace pivot with the value from UIMath.GetPivot; Custom keeps
            // whatever pivot was set.
            set 
            { 
                if (alignment_ != value) 
                {
                    alignment_ = value;
                    if (alignment_ != SpriteAlignment.Custom)
                    {
                        pivot = UIMath.GetPivot(value);
                    }
                    SetChanged(FlagPosition);
                }
            }
        }

        /// <summary>
        /// Clears the unified part without raising a flag, then sets size. After the next update,
        /// frameSize is s times the scale factors, with no share of the parent's size.
        /// </summary>
        public void SetTargetSize(Vector2 s)
        {
            unifiedSize_ = Vector2.zero;
            size = s;
        }

        /// <summary>
        /// These clip parameters are write-only and raise FlagClip only on an actual change;
        /// ResetClipParam and UpdateClip assign them.
        /// </summary>
        public Vector4 clipRoot
        {
            set { if (clipRoot_ != value){clipRoot_ = value; SetChanged(FlagClip);}}
        }
        public Vector4 clipX
        {
            set { if (clipX_ != value){clipX_ = value; SetChanged(FlagClip);}}
        }
        public Vector4 clipY
        {
            set { if (clipY_ != value) {clipY_ = value; SetChanged(FlagClip);}}
        }
        public Vector4 clipSize
        {
            set { if (clipSize_ != value) {clipSize_ = value; SetChanged(FlagClip);} }
        }
        public virtual bool clip
        {
            get 
            { 
                return clip_;
            }
            set 
            { 
                if (clip_ != value)
                {
                    clip_ = value; 
                    SetChanged(FlagClip);
                }
            }
        }
        public bool frameClip
        {
            get { return frameClip_;}
        }

        [ExposeProperty("19_Interaction", 0, 0)]
        public virtual bool click
        {
            get { return click_;}
            // Adds a BoxCollider2D on first use and sizes it at once via UpdateCollision(true);
            // turning click off only disables the collider. click_ is stored even when unchanged,
            // and no flag is raised.
            set 
            { 
                click_ = value;
                BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D>();
                if (click_)
                {
                    if (collider == null)
                    {
                        collider = gameObject.AddComponent<BoxCollider2D>();
                    }
                    collider.enabled = true;
                    UpdateCollision(true);
                }
                else
                {
                    if (collider != null)
                    {
                        collider.enabled = false;
                    }
                }
            }
        }

        [ExposeProperty("19_Interaction", 1, 0)]
        public virtual Vector2 clickAreaScale 
        {
            get { return clickAreaScale_;}
            set {if (clickAreaScale_ != value) {clickAreaScale_ = value; SetChanged(FlagClick); } }
        }

        [ExposeProperty("19_Interaction", 2, 0)]
        public UINode eventHandler
        {
            get { return eventHandler_;}
            // Hands over a held press: removing the handler tells the old one it was released, and
            // setting one where there was none tells the new one it is pressed. Swapping one
            // handler for another sends neither message.
            set 
            {
                if (value == null && eventHandler_ != null && isPressed_)
                {
                    eventHandler_.OnPress(false);
                }
                if (value != null && eventHandler_ == null && isPressed_)
                {
                    value.OnPress(true);
                }
                eventHandler_ = value;
            }
        }

        public bool IsVisible
        {
            get {return true;}
        }

        /// <summary>
        /// pos is a screen position in device pixels with y growing upward. Returns true when no
        /// clip applies; if only an ancestor clips, the same screen position is passed up to it.
        /// </summary>
        public bool HitCheck(Vector3 pos)
        {
            if (frameClip_)
            {
                if (clip_)
                {
                    // Converts to UI coordinates (y down, divided by UIScreen.PixelDensity), then
                    // to world space through the root node, matching how UpdateClip stored
                    // clipRoot_.
                    pos.y = Screen.height - pos.y;
                    pos /= UIScreen.PixelDensity;
                    Vector3 offset = rootNode.UIToWorldPoint(pos);
                    offset.x -= clipRoot_.x;
                    offset.y -= clipRoot_.y;
                    offset.z = 0;
                    
                    // Projects the offset from the clip center onto the clip's world right and
                    // down axes; the point is inside when both projections lie within ±clipSize_.
                    // Example: clipSize_ (2, 1) with projections (2.5, 0) gives false.
                    float offsetX = Vector3.Dot(offset, clipX_);
                    float offsetY = Vector3.Dot(offset, clipY_);
                    
                    if ((offsetX > clipSize_.x) || (offsetX < -clipSize_.x))
                    {
                        return false;;
                    }
                    if ((offsetY > clipSize_.y) || (offsetY < -clipSize_.y))
                    {
                        return false;
                    }
                }
                else if (parent_ != null)
                {
                    return parent_.HitCheck(pos);
                }
            }
            return true;
        }

        /// <summary>
        /// Walks parent_ links to the topmost node, or returns this node when it has no parent.
        /// </summary>
        public UINode rootNode
        {
            get
            {
                UINode node = this;
                while(node.parent_ != null)
                {
                    node = node.parent_;
                }
                return node;
            }
        }

        #endregion

        #region Tree
        /// <summary>
        /// Ignores duplicates, so reassigning parents cannot list a child twice.
        /// </summary>
        public virtual void AddChild(UINode n)
        {
            if( children_.Contains(n) )
            {
                return;
            }
            children_.Add(n);
        }
        public virtual void RemoveChild(UINode n)
        {
            children_.Remove(n);
        }
        /// <summary>
        /// Returns the live list, not a copy; changing it changes which nodes UpdateChildren
        /// visits.
        /// </summary>
        public List<UINode> GetChilds()
        {
            return children_;
        }
        /// <summary>
        /// Checks direct children only, by GameObject name, and returns the first match or null.
        /// </summary>
        public UINode GetChildByName(string name)
        {
            foreach (UINode child in children_)
            {
                if (child.gameObject.name == name)
                {
                    return child;
                }
            }
            return null;
        }
        #endregion

        #region Transform
        /// <summary>
        /// Maps a child's pixel offset and unified offset into this node's frame as (uPos − pivot)
        /// × frameSize_ + pos × frameScaleSize_. Example: frameSize_ (200, 100), pivot (0.5, 0.5),
        /// uPos (1, 0), pos (10, 10) and scale 1 give (100, −50) + (10, 10) = (110, −40).
        /// </summary>
        public virtual Vector2 ApplyPoint(Vector2 pos, Vector2 uPos)
        {
            uPos -= pivot;
            uPos.Scale(frameSize_);
            pos.Scale(frameScaleSize_);
            return pos + uPos;
        }

        /// <summary>
        /// Computes uSize × frameSize_ + s × frameScaleSize_; e.g. frameSize_ (200, 100), uSize
        /// (0.5, 1), s (20, 0) and scale 1 give (120, 100).
        /// </summary>
        public virtual Vector2 ApplySize(Vector2 s, Vector2 uSize)
        {
            uSize.Scale(frameSize_);
            s.Scale(frameScaleSize_);
            
            return uSize + s;
        }

        /// <summary>
        /// Resolves the point inside this node's own frame and converts pixels to units. It then
        /// flips y, because UI y points down while local y points up, and applies the transform.
        /// </summary>
        public Vector3 UIToWorldPoint(Vector2 pos, Vector2 uPos = new Vector2())
        {
            Vector3 v = UIMath.PixelToUnit(ApplyPoint(pos, uPos));            
            v.y *= -1;
            return transform.localToWorldMatrix.MultiplyPoint(v);
        }

        /// <summary>
        /// Same as UIToWorldPoint, but stops in this node's local space.
        /// </summary>
        public Vector3 UIToLocalPoint(Vector2 pos, Vector2 uPos = new Vector2())
        {
            Vector3 v = UIMath.PixelToUnit(ApplyPoint(pos, uPos));            
            v.y *= -1;
            return v; 
        }

        /// <summary>
        /// Goes back from world space: to local space, flip y, convert units to pixels, divide by
        /// frameScaleSize_, then subtract (unifiedPosition − pivot) × frameSize_. A zero scale
        /// component yields infinity or NaN.
        /// </summary>
        public Vector2 WorldToUIPoint(Vector3 pos)
        {
            Vector2 v = (Vector2)transform.worldToLocalMatrix.MultiplyPoint(pos);
            v.y *= -1;
            v = UIMath.UnitToPixel(v);
            v.x /= frameScaleSize_.x;
            v.y /= frameScaleSize_.y;
            Vector2 t = unifiedPosition - pivot;
            t.Scale(frameSize_);
            v -= t;
            return v;
        }
        #endregion

        #region Update
        /// <summary>
        /// Links this node to the UINode that UITools.GetParent finds for its GameObject. Returns
        /// false when the GameObject holds more than one UINode. When no parent is found, it keeps
        /// the current parent_ and returns true.
        /// </summary>
        public virtual bool UpdateTree()
        {
            UINode[] nodes = gameObject.GetComponents<UINode>();
            if (nodes.Length > 1)
            {
                Debug.LogError("Only one UINode can be in a game object! ");
                return false;
            }
            
            UINode p = UITools.GetParent<UINode>(gameObject);
            if (p == null)
            {
                return true;
            }
            parent = p;
            return true;
        }

        /// <summary>
        /// A root gets size_ × scaleSize_; a child gets the parent's ApplySize(size_, unifiedSize_)
        /// × scaleSize_. FlagSize is raised only if frameSize_ changed. Example: parent frameSize
        /// (200, 100), unifiedSize (0.5, 0), size (0, 40), scaleSize (2, 2) and parent scales of 1
        /// give (100, 40) × 2 = (200, 80).
        /// </summary>
        public virtual void UpdateSize()
        {
            Vector2 s = size_;
            frameScaleSize_ = scaleSize_;
            if (parent_ != null)
            {
                s = parent_.ApplySize(size_, unifiedSize_);
                frameScaleSize_.Scale(parent_.frameScaleSize);
            }
            s.Scale(scaleSize_);
            if (s != frameSize_)
            {
                SetChanged(FlagSize);
                frameSize_ = s;
            }
        }

        /// <summary>
        /// A child is placed in the parent's frame through its ApplyPoint, a root uses position_
        /// unchanged, and offset comes only from UpdateNode. FlagPosition is raised only when the
        /// result differs.
        /// </summary>
        public virtual void UpdatePosition(Vector2 offset = new Vector2())
        {
            Vector2 p = position_;
            if (parent_ != null)
            {
                p = parent_.ApplyPoint(position_, unifiedPosition_);
            }
            p += offset;
            if (p != framePosition_)
            {
                SetChanged(FlagPosition);
                framePosition_ = p;
            }
        }
        /// <summary>
        /// Layers add, colors multiply componentwise, and a parent's nonzero effect replaces the
        /// node's own. Example: layer 1 under parent frameLayer 3 gives 4; color (1, 1, 1, 0.5)
        /// under parent frame color (1, 0, 0, 1) gives (1, 0, 0, 0.5). Each flag is raised only if
        /// its value changed.
        /// </summary>
        public virtual void UpdateLayerColor()
        {
            int layer = this.layer;
            Color color = color_;
            int effect = effect_;
            if (parent_ != null)
            {
                layer += parent_.frameLayer_;
                color *= parent_.frameColor_;
                if (parent_.frameEffect_ != 0)
                {
                    effect = parent_.frameEffect_;
                }
            }
            if (layer != frameLayer_)
            {
                frameLayer_ = layer;
                SetChanged(FlagLayer);
            }
            if (color != frameColor_)
            {
                frameColor_ = color;
                SetChanged(FlagColor);
            }
            if (effect != frameEffect_)
            {
                frameEffect_ = effect;
                SetChanged(FlagEffect);
            }
        }

        /// <summary>
        /// Needs the BoxCollider2D that the click setter adds. The collider spans frameSize_ in
        /// units scaled by clickAreaScale_, centered on the UIMath.Center point relative to the
        /// pivot, with y flipped.
        /// </summary>
        public virtual void UpdateCollision(bool force = false)
        {
            if (click_)
            {
                if (force || IsChanged(FlagSizePosition | FlagClick))
                {
                    BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D>();
                    // Keeps the collider's values from being edited in the Inspector.
                    collider.hideFlags = HideFlags.NotEditable;
                    Vector2 realSize = UIMath.PixelToUnit(frameSize_);
                    Vector2 s = realSize;
                    s.Scale(clickAreaScale_);
                    collider.size = s;
                    Vector2 c = realSize;
                    c.Scale(UIMath.Center-pivot_);
                    c.y *= -1f;
                    collider.center = c;
                }
            }
        }

        /// <summary>
        /// Sets an open clip region centered on the node with half extents of 100000 units, so any
        /// point passes. It assigns through the properties, so FlagClip is raised if the values
        /// differed.
        /// </summary>
        protected void ResetClipParam()
        {
            Vector4 root = transform.position;
            root.w = 1;

            Vector4 x = transform.localToWorldMatrix.MultiplyVector(Vector3.right);
            Vector4 y = transform.localToWorldMatrix.MultiplyVector(Vector3.down);
            Vector4 s = new Vector4(100000, 100000, 0, 0);

            clipRoot = root;
            clipX = x;
            clipY = y;
            clipSize = s;
        }
        
        /// <summary>
        /// Runs after UpdateTransform, so the transform matrix used here already reflects this
        /// update's position.
        /// </summary>
        protected void UpdateClip()
        {
            bool enable = false;
            if (clip_)
            {
                enable = true;
                // When size, position or clip changed, rebuilds the rectangle. Its center is this
                // node's UIMath.Center point in world space, its axes follow the transform's right
                // and down, and its half extents are half the frame size in units.
                if (IsChanged(FlagSizePosition, FlagClip))
                {
                    Vector4 root = UIToWorldPoint(Vector2.zero, UIMath.Center);
                    root.w = 1;

                    Vector4 x = transform.localToWorldMatrix.MultiplyVector(Vector3.right);
                    Vector4 y = transform.localToWorldMatrix.MultiplyVector(Vector3.down);
                    Vector4 s = UIMath.PixelToUnit(frameSize_) * 0.5f;

                    clipRoot = root;
                    clipX = x;
                    clipY = y;
                    clipSize = s;
                }
            }
            else
            {
                // A non-clipping node inherits its parent's clip state and keeps the open region,
                // so HitCheck and GetClipData defer to the clipping ancestor.
                if (parent_ != null)
                {
                    enable = parent_.frameClip_;
                }
                ResetClipParam();
            }
            // A change in clip state raises FlagClip, which UpdateChildren passes on so children
            // re-evaluate.
            if (frameClip_ != enable)
            {
                frameClip_ = enable;
                SetChanged(FlagClip);
            }
        }

        /// <summary>
        /// Places the transform at framePosition_, converted to units with y flipped. z moves by
        /// −0.01 per own layer_ (layer 3 gives −0.03), z rotation is −rotation_, and scale is one,
        /// since size lives in frameSize_.
        /// </summary>
        public virtual void UpdateTransform()
        {
            if (IsChanged(FlagSizePositionLayer))
            {
                Vector3 v = UIMath.PixelToUnit(framePosition_);
                v.y *= -1;
                v.z = -layer_ * 0.01f;
                // Local values apply when there is no parent or the GameObject sits directly under
                // the parent's transform. Otherwise the same placement is computed in world space
                // through the parent's transform.
                if (parent_ == null || transform.parent == parent_.transform)
                {
                    transform.localPosition = v;
                    transform.localEulerAngles = new Vector3(0, 0, -rotation_);
                    transform.localScale = Vector3.one;
                }
                else
                {
                    transform.position = parent_.transform.localToWorldMatrix.MultiplyPoint(v);
                    transform.eulerAngles = parent_.transform.eulerAngles + new Vector3(0, 0, -rotation_);
                    transform.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// Subclass hook that runs after clip and collision are resolved and before the children
        /// update.
        /// </summary>
        public virtual void UpdateRender() {}
        
        /// <summary>
        /// Subclass hook run after every child has updated, before the mask is cleared.
        /// </summary>
        public virtual void updatePostChild(){}

        /// <summary>
        /// Passes this node's whole mask, so any change here is treated as a change in each child.
        /// </summary>
        public virtual void UpdateChildren()
        {
            foreach (UINode child in children_)
            {
                child.UpdateNode(false, changed_);
            }
        }

        /// <summary>
        /// Fills pb with the clip rectangle of this node or its nearest clipping ancestor and
        /// returns that node's instance ID, so nodes under the same clipping node get the same
        /// value. With no clipping ancestor, it returns −1 and leaves pb untouched.
        /// </summary>
        public int GetClipData(MaterialPropertyBlock pb)
        {
            if (clip_)
            {
                pb.AddVector("_ClipRoot", clipRoot_);
                pb.AddVector("_ClipX", clipX_);
                pb.AddVector("_ClipY", clipY_);
                pb.AddVector("_ClipSize", clipSize_);
                return GetInstanceID();
            }
            else if(parent_ != null)
            {
                return parent_.GetClipData(pb);
            }
            else
            {
                return -1;
            }
        }
        #endregion

        #region Interface
        /// <summary>
        /// Inactive or disabled nodes return at once and keep their mask, so pending flags survive
        /// until they are active again. The steps run in dependency order: size, position, layer
        /// and color, transform, then clip and collision, then rendering and the children.
        /// </summary>
        public void UpdateNode(bool forceAll = false, uint dirty = 0, Vector2 offset = new Vector2())
        {
            if (!gameObject.activeInHierarchy || !enabled)
            {
                return;
            }
            if (forceAll)
            {
                changed_ = uint.MaxValue;
            }
            else
            {
                SetChanged(dirty);
                // A resize is also recorded as a move, so the position flag is set whenever the
                // size flag is, including in the mask passed to children.
                if (IsChanged(FlagSize))
                {
                    SetChanged(FlagPosition);
                }
            }
            
            UpdateSize();
            UpdatePosition(offset);
            UpdateLayerColor();
            UpdateTransform();
            UpdateClip();
            UpdateCollision();

            UpdateRender();
            UpdateChildren();
            updatePostChild();
            
            // Clearing comes last, so flags raised by the steps above still reach UpdateRender and
            // the children.
            changed_ = 0;
        }

        /// <summary>
        /// Starts with the open clip region and applies the stored color name against the setting's
        /// palette.
        /// </summary>
        public virtual void Awake()
        {
            ResetClipParam();
            if (setting_ != null)
            {
                colorName = colorName_;
            }
        }

        public virtual void Start()
        {
            UpdateTree();
        }

        /// <summary>
        /// Relinks the node and marks every flag, since the tree or its values may have changed
        /// while the node was disabled.
        /// </summary>
        public virtual void OnEnable()
        {
            UpdateTree();
            changed_ = uint.MaxValue;
        }

        /// <summary>
        /// Releases a held press so the handler is not left pressed by a node that can no longer
        /// send the release.
        /// </summary>
        public virtual void OnDisable()
        {
            if (isPressed_ && eventHandler_ != null)
            {
                isPressed_ = false;
                eventHandler_.OnPress(isPressed_);
            }
        }

        public virtual void Update() {}

        public virtual void LateUpdate() {}

        /// <summary>
        /// Unlinks from the parent's list so UpdateChildren no longer visits this node.
        /// </summary>
        public virtual void OnDestroy()
        {
            if (parent_ != null)
            {
                parent_.RemoveChild(this);
            }
            
            UITools.RemoveFontMaterial(GetInstanceID());
        }
        #endregion

        // event handler
        public virtual void OnPress(bool pressed)
        {
            // Records the state for the handler hand-over and OnDisable. SendMessage reaches every
            // component on the handler's GameObject, so a handler that is itself a UINode records
            // the state and forwards it along its own eventHandler_, letting handlers chain.
            isPressed_ = pressed;
            if (eventHandler_ != null)
            {
                eventHandler_.gameObject.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Forwarded like OnPress, as are the handlers below; no error occurs if nothing on the
        /// handler's GameObject receives it.
        /// </summary>
        public virtual void OnClick()
        {
            if (eventHandler_ != null)
            {
                eventHandler_.gameObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnDoubleClick()
        {
            if (eventHandler_ != null)
            {
                eventHandler_.gameObject.SendMessage("OnDoubleClick", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnSelect(bool selected)
        {
            if (eventHandler_ != null)
            {
                eventHandler_.gameObject.SendMessage("OnSelect", selected, SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnDrag(Vector2 delta)
        {
            if (eventHandler_ != null)
            {
                eventHandler_.gameObject.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnDrop(GameObject go)
        {
            if (eventHandler_ != null)
            {
                eventHandler_.gameObject.SendMessage("OnDrop", go, SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnSubmit()
        {
            if (eventHandler_ != null)
            {
                eventHandler_.gameObject.SendMessage("OnSubmit", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// An empty or null id returns this node. Otherwise it searches this node and its
        /// descendants, inactive ones included, and returns the first with that id or null.
        /// </summary>
        public UINode GetUINode(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return this;
            }
            UINode[] nodes = GetComponentsInChildren<UINode>(true);
            foreach (UINode node in nodes)
            {
                if (node.id == id)
                {
                    return node;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Base scrolling defaults: GetScrollPosition returns (1, 1), SetScroll is forwarded as a
        /// drag, and GetScrollSize is the resolved size.
        /// </summary>
        public virtual Vector2 GetScrollPosition(bool horizal)
        {
            return Vector2.one;
        }
        public virtual void SetScroll(Vector2 delta)
        {
            OnDrag(delta);
        }
        public virtual Vector2 GetScrollSize()
        {
            return frameSize;
        }
        
        public virtual void SetData(object value) {}
        public virtual void SetData(DS.DataStore ds, string path){}

        /// <summary>
        /// Draws a fully transparent cube over the node's resolved rectangle in local space;
        /// DrawGizmosBorder outlines the same rectangle in the given color.
        /// </summary>
        protected void DrawGizmosForSelect()
        {
            Vector3 pos = UIMath.PixelToUnit(ApplyPoint(Vector2.zero, UIMath.Center));
            pos.y *= -1;
            Vector3 s = UIMath.PixelToUnit(ApplySize(Vector2.zero, Vector2.one));
            Matrix4x4 mat = transform.localToWorldMatrix;
            Gizmos.matrix = mat;
            Gizmos.color = new Color(0, 0, 0, 0);
            Gizmos.DrawCube(pos, s);
        }
        protected void DrawGizmosBorder(Color color)
        {
            // The center is the UIMath.Center point of this node's frame, and ApplySize(0, 1)
            // equals frameSize_; both are converted to units with y flipped.
            Vector3 pos = UIMath.PixelToUnit(ApplyPoint(Vector2.zero, UIMath.Center));
            pos.y *= -1;
            Vector3 s = UIMath.PixelToUnit(ApplySize(Vector2.zero, Vector2.one));
            Matrix4x4 mat = transform.localToWorldMatrix;
            Gizmos.matrix = mat;
            Gizmos.color = color;
            Gizmos.DrawWireCube(pos, s);
        }

        /// <summary>
        /// Sets color without storing the name in colorName_; an unknown name gives white.
        /// </summary>
        public void SetUISettingColor(string colorName)
        {
            if (setting != null)
            {
                color = setting.GetColor(colorName);
            }
        }
#region Utils
        /// <summary>
        /// Re-sends the caller string as OnAnimationEnd to every component on this GameObject.
        /// </summary>
        void AnimationEnd(string caller)
        {
            gameObject.SendMessage("OnAnimationEnd", caller, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Computes the overlap area of the two colliders' world bounds in the x–y plane, or 0 when
        /// either collider is missing or they do not overlap. Example: x 0..4, y 0..2 against x
        /// 3..6, y 1..5 gives (4 − 3) × (2 − 1) = 1.
        /// </summary>
        public float GetCollisionArea(GameObject collisionObj)
        {
            GameObject go = gameObject;
            float area = 0f;
            if (go == null || collisionObj == null || go.collider2D == null || collisionObj.collider2D == null)
            {
                return area;
            }
            
            Bounds bounds1 = go.collider2D.bounds;
            Bounds bounds2 = collisionObj.collider2D.bounds;
            float left = Math.Max(bounds1.min.x, bounds2.min.x);
            float top = Math.Max(bounds1.min.y, bounds2.min.y); // down is smaller than up
            float right = Math.Min(bounds1.max.x, bounds2.max.x);
            float bottom = Math.Min(bounds1.max.y, bounds2.max.y);
            
            // Bounds that only touch give zero width or height, so the area stays 0.
            if (top <= bottom && left <= right)
            {
                area = (right - left) * (bottom - top);
            }
            return area;
        }
#endregion
    }
}
