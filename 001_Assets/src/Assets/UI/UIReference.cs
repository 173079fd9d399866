/*
 * Keeps one live copy of a chosen UINode prefab inside this group. Setting RefPrefab copies the
 * prefab's size and unified size onto this node, destroys the current copy and builds a new one.
 * OnEnable also builds the copy, and OnDisable destroys it only outside play mode. In play mode
 * the copy is parented under this transform. In the editor it is not parented and is flagged
 * HideAndDontSave, so it is neither shown nor saved with the scene. In both modes it is tied to
 * this node through its UINode parent and eventHandler fields.
 */
using UnityEngine;
namespace ZENLANIX.UI
{
        [ExecuteInEditMode]
        public class UIReference : UIGroup
        {
                [SerializeField,HideInInspector]
                private  UINode refPrefab_;
                
                /// <summary>
                /// Not serialized, so the copy is rebuilt by CreateObject after each load or
                /// enable.
                /// </summary>
                private  UINode refObject_;
                public UIReference()
                {
                }
                /// <summary>
                /// The getter reads the backing field scaleSize_ directly, while the setter goes
                /// through the base property.
                /// </summary>
                [ExposeProperty("10_Transform",4,ZENLANIX.UI.UI_TYPE.UI_VECTOR2)]
                public override UnityEngine.Vector2 scaleSize
                {
                        get
                        {
                                return base.scaleSize_;
                        }
                        set
                        {
                                base.scaleSize = value;
                        }
                }
                public UINode refObject
                {
                        get
                        {
                                return refObject_;
                        }
                }
                [ExposeProperty("20_Prefab", 0, ZENLANIX.UI.UI_TYPE.UI_NODE_PREFAB)]
                public UINode RefPrefab
                {
                        get
                        {
                                return refPrefab_;
                        }
                        set
                        {
                                // Reassigning the same prefab does nothing, so the existing copy
                                // is not rebuilt.
                                if (refPrefab_ != value)
                                {
                                        refPrefab_ = value;
                                        // A null prefab leaves the current sizes untouched and
                                        // only removes the copy, because CreateObject then returns
                                        // early.
                                        if (refPrefab_ != null)
                                        {
                                                size_ = refPrefab_.size;
                                                unifiedSize_ = refPrefab_.unifiedSize;
                                        }
                                        // Delete must come first: CreateObject returns at once
                                        // while refObject_ is still set.
                                        DeleteObject();
                                        CreateObject();
                                }
                        }
                }
                private void CreateObject()
                {
                        if (refObject_ != null)
                        {
                                return;
                        }
                        // With no parent transform nothing is built yet; a later OnEnable tries
                        // again.
                        if (refPrefab_ == null || transform.parent == null)
                        {
                                return;
                        }
                        refObject_ = Object.Instantiate(refPrefab_) as UINode;
                        // Both positions are zeroed so the copy sits at this node's origin,
                        // whatever the prefab held.
                        refObject_.position = UnityEngine.Vector2.zero;
                        refObject_.unifiedPosition = UnityEngine.Vector2.zero;
                        refObject_.parent = this;
                        refObject_.eventHandler = this;
                        if (Application.isPlaying)
                        {
                                refObject_.transform.parent = transform;
                        }
                        else
                        {
                                UITools.SetHideFlag(refObject_.gameObject, HideFlags.HideAndDontSave);
                        }
                }
                private void DeleteObject()
                {
                        if (refObject_ != null)
                        {
                                // DestroyImmediate also works in edit mode, where deferred Destroy
                                // is not allowed.
                                Object.DestroyImmediate(refObject_.gameObject);
                                refObject_ = null;
                        }
                }
                public override void OnEnable()
                {
                        base.OnEnable();
                        CreateObject();
                }
                public override void OnDisable()
                {
                        base.OnDisable();
                        // In play mode the copy is kept across disable. The next OnEnable finds
                        // refObject_ set and reuses it.
                        if (!Application.isPlaying)
                        {
                                DeleteObject();
                        }
                }
        }
}
