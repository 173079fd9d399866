/*
 * Draws one Sprite through a SpriteRenderer taken from RenderPool when rendering starts and handed
 * back on disable. Setters record what changed with SetChanged, and UpdateRender redoes only the
 * affected parts: transform and sprite under one set of flags, material and texture with optional
 * clip data under another, and color under a third. frameSprite_ mirrors sprite_ and is what gets
 * drawn and measured. Unless keepSize_ is set, assigning a new sprite or enabling the widget
 * resizes it to the sprite's pixel size.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    /// <summary>
    /// UI Sprite.
    /// </summary>
    [ExecuteInEditMode]
    public class UISprite : UIWidget
    {
        /// <summary>
        /// Raised when the sprite is replaced; UpdateRender checks it alongside other flags to redo
        /// both transform and material.
        /// </summary>
        public const int FlagSprite = 1024;

        [SerializeField, HideInInspector] // Store
        protected Sprite sprite_;

        /// <summary>
        /// The sprite actually drawn and measured; not serialized, so it is refreshed from sprite_
        /// on enable and by the sprite setter.
        /// </summary>
        protected Sprite frameSprite_;

        [SerializeField, HideInInspector] // Store
        protected bool keepSize_;

        [SerializeField, HideInInspector] // Setting
        protected bool flip_;

        /// <summary>
        /// Obtained lazily by UpdateRender and returned to the pool on disable, so a disabled
        /// widget holds none.
        /// </summary>
        SpriteRenderer render_;

        [ExposeProperty("Sprite Setting", 0)]
        public virtual Sprite sprite
        {
            get { return sprite_; }
            set 
            {
                if ( sprite_ != value )
                {
                    sprite_ = value;
                    frameSprite_ = sprite_;
                    SetChanged(FlagSprite);
                    if ( !keepSize_ )
                    {
                        MakePixelPerfect();
                    }
                }
            }
        }

        /// <summary>
        /// Turning keepSize off immediately resizes to the sprite; turning it on leaves the current
        /// size.
        /// </summary>
        [ExposeProperty("Sprite Setting", 0)]
        public bool KeepSize
        {
            get { return keepSize_; }
            set 
            { 
                    if ( keepSize_ != value)
                    {
                        keepSize_ = value;
                        if ( !keepSize_ )
                        {
                            MakePixelPerfect();
                        }
                    }
            }
        }

        [ExposeProperty("Sprite Setting", 0)]
        public bool flip 
        {
            get { return flip_; }
            // Changing flip raises change flag 2 so UpdateRender can redo the rotation.
            set { if ( flip_ != value ) {flip_ = value; SetChanged(2u);} }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // frameSprite_ isn't serialized, so it is restored from sprite_ before any measuring.
            frameSprite_ = sprite_;
            if ( !keepSize_ )
            {
                MakePixelPerfect();
            }
        }

        public override void OnDisable()
        {
            base.OnDisable();
            DeleteRender();
        }

        void CreateRender()
        {
            if ( render_ != null )
            {
                return ;
            }
            render_ = RenderPool.CreateSprite();
            render_.sprite = frameSprite_;
            render_.gameObject.layer = gameObject.layer;
        }

        /// <summary>
        /// Clearing render_ lets the next UpdateRender take a fresh renderer from the pool.
        /// </summary>
        void DeleteRender()
        {
            RenderPool.DeleteSprite(render_);
            render_ = null;
        }

        /// <summary>
        /// Clears unifiedSize, then sets size to the sprite bounds converted from units to pixels;
        /// with no sprite only unifiedSize is cleared.
        /// </summary>
        public override void MakePixelPerfect()
        {
           
                unifiedSize = Vector2.zero;
                if ( frameSprite_ != null )
                {
                    size = UIMath.UnitToPixel(frameSprite_.bounds.size);
                }
        }

        public override void UpdateRender()
        {
            // Without a sprite the renderer goes back to the pool, so nothing is drawn until a
            // sprite is set.
            if ( frameSprite_ == null )
            {
                DeleteRender();
                return ;
            }
            if ( render_ == null )
            {
                CreateRender();
            }
            // Position comes from the sprite's pivot within its bounds mapped through
            // UIToWorldPoint, and scale stretches the sprite's native pixel size to frameSize_;
            // e.g. a 64x32 sprite in a 128x32 frame gets scale (2, 1, 1).
            if ( IsChanged(FlagSprite, 7u) )
            {
                Vector3 pivot = Vector2.zero;
                Vector3 scale = Vector3.one;

                pivot = UIMath.GetPivot(frameSprite_.bounds);
                Vector3 offset = UIToWorldPoint(Vector2.zero, pivot);

                Vector2 originSize = UIMath.UnitToPixel(frameSprite_.bounds.size);

                scale.x = frameSize_.x / originSize.x;
                scale.y = frameSize_.y / originSize.y;

                render_.transform.position = offset;
                if ( !flip_ )
                {
                    render_.transform.rotation = transform.rotation;
                }
                else
                {
                    // Applies a 180 degree turn about the world up axis on top of the widget's own
                    // rotation.
                    render_.transform.rotation =  Quaternion.AngleAxis(180, Vector3.up) * transform.rotation;
                }

                render_.transform.localScale = scale;
                render_.sprite = frameSprite_;
                render_.sortingOrder = frameLayer_;
            }
            // Material and texture are rebuilt on flag 16 or a new sprite. tmpPB is a shared
            // scratch block, cleared before each use, and SetPropertyBlock copies its values into
            // this renderer. The clip branch adds GetClipData's values to the block.
            if ( IsChanged(16u, FlagSprite) )
            {
                if ( frameClip_ )
                {
                    render_.sharedMaterial = UITools.GetMaterial(frameEffect_, frameClip_);
                    UITools.tmpPB.Clear();
                    UITools.tmpPB.AddTexture("_MainTex", frameSprite_.texture);
                    GetClipData(UITools.tmpPB);
                    render_.SetPropertyBlock(UITools.tmpPB);
                }
                else
                {
                    render_.sharedMaterial = UITools.GetMaterial(frameEffect_, frameClip_);
                    UITools.tmpPB.Clear();
                    UITools.tmpPB.AddTexture("_MainTex", frameSprite_.texture);
                    render_.SetPropertyBlock(UITools.tmpPB);
                }
            }

            // Color is pushed to the renderer only when flag 8 is raised.
            if ( IsChanged(8u) )
            {
                render_.color = frameColor_;
            }

        }
    }
}
