/*
 * Base for leaf UI elements. It re-declares the transform properties so that each carries an
 * ExposeProperty entry in group "10_Transform". It refuses children and destroys itself when
 * placed under anything other than a screen or a group. Its getters read the backing fields
 * directly, while its setters go through the base setters.
 */
namespace ZENLANIX.UI {
    using UnityEngine;

    [ExecuteInEditMode]
    public abstract class UIWidget : UINode
    {
        protected UIWidget()
        {

        }

        [ExposeProperty("10_Transform", 0, 0)]
        public override Vector2 position {
            get { return position_; } 
            set { base.position = value; }
        }

        [ExposeProperty("10_Transform", 1, 0)]
        public override Vector2 unifiedPosition {
            get { return unifiedPosition_; }
            set { base.unifiedPosition = value; }
        }

        [ExposeProperty("10_Transform", 2, 0)]
        public override Vector2 size {
            get { return size_; } 
            set { base.size = value; }
        }

        [ExposeProperty("10_Transform", 3, 0)]
        public override Vector2 unifiedSize {
            get { return unifiedSize_; }
            set { base.unifiedSize = value; }
        }

        [ExposeProperty("10_Transform", 4, 0)]
        public override Vector2 scaleSize {
            get { return scaleSize_; }
            set { base.scaleSize = value; }
        }

        [ExposeProperty("10_Transform", 5, 0)]
        public override float rotation {
            get { return rotation_; }
            set { base.rotation = value; }
        }
        
        /// <summary>
        /// Widgets are leaves: adding or removing a child only logs an error and changes nothing.
        /// </summary>
        public override void AddChild(UINode n)
        {
            Debug.LogError("Can not add new node to UIWidget");
        }
        
        public override void RemoveChild(UINode n)
        {
            Debug.LogError("Can not remove new node from UIWidget");
        }

        /// <summary>
        /// If the parent is anything other than a UIScreen or UIGroup, the widget destroys its own
        /// GameObject at once and reports failure; a null parent passes.
        /// </summary>
        public override bool UpdateTree()
        {
            if (!base.UpdateTree()) {
                return false;
            }
            
            if (parent_ != null && !(parent_ is UIScreen) && !(parent_ is UIGroup)) {
                Object.DestroyImmediate(gameObject);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Empty by default; UIButton.SetSprite calls it after a sprite swap unless keepSize_ is
        /// set.
        /// </summary>
        public virtual void MakePixelPerfect() {
        }
        
        void OnDrawGizmosSelected() {
            DrawGizmosBorder(Color.white);
        }        

        void OnDrawGizmos() {
            DrawGizmosForSelect();
        }
    }
}
