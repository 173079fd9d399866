/*
 * Draws one Texture2D over the widget's rectangle as a single quad from RenderPool, taken in
 * OnEnable and returned in OnDisable. UpdateRender hides the quad when there is no texture.
 * Otherwise it rebuilds the vertices, the material and property block, and the transform, each
 * only when the change bits it tests are set. SetData loads a texture by path through Assets and
 * unloads the previous path, and OnDestroy unloads the last path loaded.
 */
using System;
using UnityEngine;

namespace ZENLANIX.UI
{
    [ExecuteInEditMode]
    public class UITexture : UIWidget
    {
        /// <summary>
        /// Change bit set when the texture is replaced. It is tested by all three update steps in
        /// UpdateRender.
        /// </summary>
        public const int FlagTexture = 0x400;

        [SerializeField, HideInInspector]
        private Texture2D texture_;

        private UIMesh render_;

        /// <summary>
        /// Path of the texture loaded through SetData. It is kept so the asset can be unloaded when
        /// replaced or when the widget is destroyed.
        /// </summary>
        protected string texturePath;

        [ExposeProperty("Texture Setting")]
        public Texture2D texture {
            set {
                if (texture_ != value) {
                    texture_ = value;
                    SetChanged(FlagTexture);
                }
            }   

            get {
                return texture_;
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            CreateRender();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            DeleteRender();
        }

        private void CreateRender() {
            if (render_ != null) {
                return;
            }

            render_ = RenderPool.CreateUIMesh();
            render_.gameObject.layer = this.gameObject.layer;
        }

        private void DeleteRender() {
            RenderPool.DeleteUIMesh(render_);
            render_ = null;
        }

        public override void UpdateRender()
        {
            // Hides the quad and drops its texture reference, so a pooled mesh does not keep
            // showing the old image.
            if (texture_ == null) {
                render_.gameObject.SetActive(false);
                if (render_.material != null) {
                    render_.material.mainTexture = null;
                }
                return;
            }
            else {
                render_.gameObject.SetActive(true);
            }

            // The vertices run top-left, top-right, bottom-right, bottom-left, matching the UVs
            // (0,1), (1,1), (1,0), (0,0), so the texture appears upright over the whole rect. All
            // four corners get frameColor_.
            if (IsChanged(1, 32, 8, FlagTexture)) {
                render_.Clear();
                render_.verts.Add(UIToLocalPoint(Vector2.zero, Vector2.zero));
                render_.verts.Add(UIToLocalPoint(Vector2.zero, UIMath.TopRight));
                render_.verts.Add(UIToLocalPoint(Vector2.zero, UIMath.BottomRight));
                render_.verts.Add(UIToLocalPoint(Vector2.zero, UIMath.BottomLeft));

                render_.uvs.Add(new Vector2(0f, 1f));
                render_.uvs.Add(new Vector2(1f, 1f));
                render_.uvs.Add(new Vector2(1f, 0f));
                render_.uvs.Add(new Vector2(0f, 0f));

                render_.cols.Add(this.frameColor_);
                render_.cols.Add(this.frameColor_);
                render_.cols.Add(this.frameColor_);
                render_.cols.Add(this.frameColor_);

                render_.UpdateMesh();
            }

            // The material depends on the effect and the clip flag, and the clip branch also
            // writes the clip data. The shared tmpPB is cleared before each use.
            if (IsChanged(16, FlagTexture)) {
                if (frameClip_) {
                    render_.material = UITools.GetMaterial(frameEffect_, frameClip_);
                    UITools.tmpPB.Clear();
                    UITools.tmpPB.AddTexture("_MainTex", texture_);
                    this.GetClipData(UITools.tmpPB);
                    render_.renderer.SetPropertyBlock(UITools.tmpPB);
                }
                else {
                    render_.material = UITools.GetMaterial(frameEffect_, frameClip_);
                    UITools.tmpPB.Clear();
                    UITools.tmpPB.AddTexture("_MainTex", texture_);
                    render_.renderer.SetPropertyBlock(UITools.tmpPB);
                }
            }

            // The vertices come from UIToLocalPoint, so the mesh sits at the widget's transform
            // with unit scale.
            if (IsChanged(7, FlagTexture)) {

                render_.transform.position = this.transform.position;
                render_.transform.rotation = this.transform.rotation;
                render_.transform.localScale = Vector3.one;
                render_.sortingOrder = frameLayer_;
            }
        }

        /// <summary>
        /// Calls ToString on the value, so a null value throws. The same path returns early. If the
        /// load returns null, the path is still recorded but the current texture stays.
        /// </summary>
        public override void SetData(System.Object value) {
            string path = value.ToString();
            if(string.IsNullOrEmpty(path) || path == texturePath) {
                return;
            }

            if (texturePath != null && texturePath != path) {
                Assets.UnLoad(texturePath);
            }

            Texture2D texture = Assets.Load<Texture2D>(path);
            texturePath = path;
            if(texture != null) {
                this.texture = texture;
            }
        }

        /// <summary>
        /// Releases the last loaded path; a texture assigned directly through the property is not
        /// unloaded here.
        /// </summary>
        public override void OnDestroy() {
            base.OnDestroy();
            if(texturePath != null) {
                Assets.UnLoad(texturePath);
            }
        }
    }
}
