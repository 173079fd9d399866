/*
 * Hosts an instance of a prefab inside the UI and keeps it at the widget's position, rotation,
 * scale and sorting order. Setting prefab destroys the current instance and creates a new one.
 * Setting instance adopts a given object instead. In play mode the instance is parented under the
 * widget. In edit mode it is hidden, not saved with the scene, and destroyed on disable.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    [ExecuteInEditMode]
    public class UIVehicle : UIWidget
    {
        [SerializeField, HideInInspector]
        private GameObject prefab_;

        private GameObject instance_;

        [ExposeProperty("20_Prefab")]
        public GameObject prefab {
            set {
                if(prefab_ != value)
                {
                    prefab_ = value;
                    DeleteObject();
                    CreateObject();
                }
            }
            get {
                return prefab_;
            }
        }

        public GameObject instance {
            get {
                return instance_;
            }

            // The previous instance is destroyed before the new object is taken over. Assigning
            // null just removes the current instance.
            set {
                if(instance_ != value) {
                    DeleteObject();
                    instance_ = value;
                    if (instance_ == null) {
                        return;
                    }
                    UITools.SetLayer(instance_, base.gameObject.layer);
                    Assets.FixupEditorMaterials(instance_);

                    if (Application.isPlaying) {
                        instance_.transform.parent = this.transform;
                    }
                    else {
                        UITools.SetHideFlag(instance_, HideFlags.HideAndDontSave);
                        UpdateRender();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when an instance already exists or no prefab is set.
        /// </summary>
        private void CreateObject() {
            if(instance_ != null) {
                return;
            }

            if (prefab_ == null) {
                return;
            }

            instance_ = GameObject.Instantiate(prefab_) as GameObject;
            UITools.SetLayer(instance_, base.gameObject.layer);
            Assets.FixupEditorMaterials(instance_);

            // In play mode parenting makes the instance follow the widget's hierarchy. In edit
            // mode it is hidden, not saved, and placed once through UpdateRender.
            if (Application.isPlaying) {
                instance_.transform.parent = this.transform;
            }
            else {
                UITools.SetHideFlag(instance_, HideFlags.HideAndDontSave);
                UpdateRender();
            }
        }

        private void DeleteObject() {
            if(instance_ != null) {
                // DestroyImmediate is used because Destroy cannot be called in edit mode.
                GameObject.DestroyImmediate(this.instance_);
                instance_ = null;
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            CreateObject();
        }

        /// <summary>
        /// In play mode the instance survives disable as a child and is only deactivated with the
        /// widget.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            if (!Application.isPlaying) {
                DeleteObject();
            }
        }

        public override void UpdateRender()
        {
            if(instance_ == null) {
                return;
            }

            // Scale comes from frameScaleSize_ with z fixed at 1. Every renderer in the instance
            // gets frameLayer_ as its sorting order, so the prefab draws in UI order.
            instance_.transform.localScale = new Vector3(frameScaleSize_.x, frameScaleSize_.y, 1f);
            instance_.transform.position = this.transform.position;
            instance_.transform.rotation = this.transform.rotation;

            Renderer[] renderers = instance_.GetComponentsInChildren<Renderer>();
            if(renderers != null)
            {
                foreach (var item in renderers)
                {
                    item.sortingOrder = frameLayer_;
                }
            }
        }
    }
}
