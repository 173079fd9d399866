/*
 * Draws a widget from a sliced sprite: the corner slices keep their size, and the edge and center
 * slices are stretched or tiled to fill the widget's frame size. The property setters only record
 * change bits through SetChanged. UpdateRender calls UpdateSliced, which rebuilds every quad of
 * the pooled mesh when a geometry bit is set and otherwise only recolours it. UpdateRender then
 * places the mesh and applies the material and texture property block. The mesh is taken from
 * RenderPool in OnEnable and handed back in OnDisable, so rendering expects the component to be
 * enabled. MakePixelPerfect grows the size to at least the border sizes.
 */
using System;
using UnityEngine;

namespace ZENLANIX.UI
{
    /// <summary>
    /// Lets OnEnable and OnDisable run in the editor too, so the pooled mesh is also created and
    /// returned outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class UISpriteSliced : UIWidget
    {
        /// <summary>
        /// NineGrid uses all nine slices. ThreeHorizon uses only the left, center and right slices
        /// of the middle row. ThreeVertical uses only the top, center and bottom slices of the
        /// middle column.
        /// </summary>
        public enum SlicedType
        {
            NineGrid,
            ThreeHorizon,
            ThreeVertical
        }

        /// <summary>
        /// Change bits passed to SetChanged and IsChanged. Each is a single separate bit, so they
        /// combine with the bits 1 and 8 that this class also tests.
        /// </summary>
        public const int FlagSprite = 1024;
        public const int FlagSlicedType = 2048;
        public const int FlagTiled = 4096;

        [SerializeField, HideInInspector]
        protected SlicedType slicedType_;
        [SerializeField, HideInInspector]
        protected UISlicedData slicedData_;
        [SerializeField, HideInInspector]
        protected bool tiled_;

        /// <summary>
        /// Pooled mesh holding all quads. It is null while the component is disabled.
        /// </summary>
        private UIMesh mesh_;

        [ExposeProperty("Sliced Sprite Data")]
        public UISlicedData slicedData
        {
            get { return slicedData_; }
            set
            {
                // Marks a change only when the value really differs, so assigning the same data
                // does not force a mesh rebuild.
                if (slicedData_ != value)
                {
                    slicedData_ = value;
                    SetChanged(FlagSprite);
                }
            }
        }

        [ExposeProperty("Sliced Type")]
        public SlicedType slicedType
        {
            get { return slicedType_; }
            set
            {
                if (slicedType_ != value)
                {
                    slicedType_ = value;
                    SetChanged(FlagSlicedType);
                }
            }
        }

        [ExposeProperty("Sliced Type")]
        public bool tiled
        {
            get { return tiled_; }
            set
            {
                if (tiled_ != value)
                {
                    tiled_ = value;
                    SetChanged(FlagTiled);
                }
            }
        }

        /// <summary>
        /// Runs only when no mesh is held, so a repeated OnEnable does not take a second mesh from
        /// the pool. Quads are built in pixel units, and the PixelToUnit(1) scale turns them into
        /// world units.
        /// </summary>
        void CreateRender()
        {
            if (mesh_ == null)
            {
                mesh_ = RenderPool.CreateUIMesh();
                float uintScale = UIMath.PixelToUnit(1);
                mesh_.transform.position = this.transform.position;
                mesh_.transform.rotation = this.transform.rotation;
                mesh_.transform.localScale = new Vector3(uintScale, uintScale, 1f);
                mesh_.gameObject.layer = this.gameObject.layer;
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            this.CreateRender();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // Returns the mesh to the pool and clears the field, so the next OnEnable fetches a
            // fresh mesh through CreateRender.
            RenderPool.DeleteUIMesh(mesh_);
            mesh_ = null;
        }

        public override void UpdateRender()
        {
            // Without slice data nothing is rebuilt, and the mesh keeps whatever it last showed.
            if (slicedData_ == null)
            {
                return;
            }
            UpdateSliced();

            // Quads are laid out from (0,0) to the right and downward (negative y), so the mesh is
            // anchored at the widget's UI point zero.
            if (changed_ != 0)
            {
                mesh_.transform.position = UIToWorldPoint(Vector2.zero);
                mesh_.transform.rotation = this.transform.rotation;
                mesh_.sortingOrder = frameLayer_;
                // The clipped branch also writes the clip data into the block. The shared tmpPB is
                // cleared before each use, so no texture or clip values carry over from another
                // widget.
                if (frameClip_)
                {
                    mesh_.material = UITools.GetMaterial(frameEffect_, frameClip_);
                    UITools.tmpPB.Clear();
                    UITools.tmpPB.AddTexture("_MainTex", slicedData_.GetTexture());
                    this.GetClipData(UITools.tmpPB);
                    mesh_.renderer.SetPropertyBlock(UITools.tmpPB);
                }
                else
                {
                    mesh_.material = UITools.GetMaterial(frameEffect_, frameClip_);
                    UITools.tmpPB.Clear();
                    UITools.tmpPB.AddTexture("_MainTex", slicedData_.GetTexture());
                    mesh_.renderer.SetPropertyBlock(UITools.tmpPB);
                }
            }
        }

        private void UpdateSliced()
        {
            bool changed = false;
            // Any change to the type, sprite, tiling or bit 1 clears the mesh and rebuilds every
            // quad. The local flag records whether UpdateMesh is needed at the end.
            if (IsChanged(FlagSlicedType, 1, FlagSprite, FlagTiled))
            {
                changed = true;
                mesh_.Clear();
                if(frameSize_.x < float.MinValue || frameSize_.y < float.MinValue)
                {
                    return;
                }

                Vector2 minSize = Vector2.zero;
                Vector4 originSize = Vector4.zero;
                Vector2 tiledSize = Vector2.zero;
                int tileCountX = 0, tileCountY = 0;
                var topLeft = slicedData_.GetSlicedRect(SpriteAlignment.TopLeft);
                var topCenter = slicedData_.GetSlicedRect(SpriteAlignment.TopCenter);
                var topRight = slicedData_.GetSlicedRect(SpriteAlignment.TopRight);
                var centerLeft = slicedData_.GetSlicedRect(SpriteAlignment.LeftCenter);
                var center = slicedData_.GetSlicedRect(SpriteAlignment.Center);
                var centerRight = slicedData_.GetSlicedRect(SpriteAlignment.RightCenter);
                var bottomLeft = slicedData_.GetSlicedRect(SpriteAlignment.BottomLeft);
                var bottomCenter = slicedData_.GetSlicedRect(SpriteAlignment.BottomCenter);
                var bottomRight = slicedData_.GetSlicedRect(SpriteAlignment.BottomRight);
                // originSize holds the border sizes: x is left, y is top, z is right and w is
                // bottom, each the larger of the two corners on that side. For corners TL 10x12,
                // TR 8x14, BL 11x6 and BR 9x7 this gives x=11, y=14, z=9 and w=7, so minSize is
                // (20,21).
                if (slicedType_ == SlicedType.NineGrid)
                {
                    Vector2 tmpSize;
                    tmpSize = topLeft.size;
                    originSize.x = tmpSize.x; originSize.y = tmpSize.y;
                    tmpSize = topRight.size;
                    originSize.y = Mathf.Max(originSize.y, tmpSize.y); originSize.z = tmpSize.x;
                    tmpSize = bottomLeft.size;
                    originSize.x = Mathf.Max(originSize.x, tmpSize.x); originSize.w = tmpSize.y;
                    tmpSize = bottomRight.size;
                    originSize.z = Mathf.Max(originSize.z, tmpSize.x); originSize.w = Mathf.Max(originSize.w, tmpSize.y);
                    minSize.x = originSize.x + originSize.z;
                    minSize.y = originSize.y + originSize.w;
                }
                // ThreeHorizon sets only the left and right widths. The top and bottom stay 0, so
                // minSize.y is 0 and the edges span the full height.
                if (slicedType_ == SlicedType.ThreeHorizon)
                {
                    originSize.x = centerLeft.size.x;
                    originSize.z = centerRight.size.x;
                    minSize.x = originSize.x + originSize.z;
                }
                if (slicedType_ == SlicedType.ThreeVertical)
                {
                    originSize.y = topCenter.size.y;
                    originSize.w = bottomCenter.size.y;
                    minSize.y = originSize.y + originSize.w;
                }

                // When the frame is narrower than both borders together, both borders shrink by
                // the same ratio. A frame width of 10 against a minSize of 20 gives 0.5, so
                // borders of 11 and 9 become 5.5 and 4.5, with no middle width left.
                if (frameSize_.x < minSize.x)
                {
                    float ratio = frameSize_.x / minSize.x;
                    originSize.x *= ratio;
                    originSize.z *= ratio;
                    minSize.x = frameSize_.x;
                }
                // Vertical counterpart: top and bottom borders are scaled down so they exactly
                // fill the frame height.
                if (frameSize.y < minSize.y)
                {
                    float ratio = frameSize_.y / minSize.y;
                    originSize.y *= ratio;
                    originSize.w *= ratio;
                    minSize.y = frameSize_.y;
                }
                // The tile size is the largest of the center slice and the middle edge slices. The
                // tile count is then rounded up and the tile size shrunk so the tiles fill the gap
                // exactly. For a frame width of 100, minSize of 20 and tile width of 30, the count
                // is ceil(80/30)=3 and each tile is 80/3≈26.67 wide.
                if (tiled_)
                {
                    if (slicedType_ == SlicedType.NineGrid)
                    {
                        tiledSize.x = topCenter.size.x;
                    }
                    if (slicedType_ == SlicedType.NineGrid)
                    {
                        tiledSize.x = Mathf.Max(tiledSize.x, bottomCenter.size.x);
                    }
                    if (slicedType_ == SlicedType.NineGrid)
                    {
                        tiledSize.y = centerLeft.size.y;
                    }
                    if (slicedType_ == SlicedType.NineGrid)
                    { 
                        tiledSize.y = Mathf.Max(tiledSize.y, centerRight.size.y);
                    }
                    var tmpSize = center.size;
                    tiledSize.x = Mathf.Max(tiledSize.x, tmpSize.x);
                    tiledSize.y = Mathf.Max(tiledSize.y, tmpSize.y);
                    if (frameSize_.x > minSize.x && slicedType_ != SlicedType.ThreeVertical)
                    {
                        tileCountX = Mathf.CeilToInt((frameSize_.x - minSize.x) / tiledSize.x);
                        tiledSize.x = (frameSize_.x - minSize.x) / tileCountX;
                        // A horizontal three-slice has one row of tiles as tall as the whole
                        // frame.
                        if (slicedType_ == SlicedType.ThreeHorizon)
                        {
                            tileCountY = 1;
                            tiledSize.y = frameSize_.y;
                        }
                    }
                    if (frameSize_.y > minSize.y && slicedType_ != SlicedType.ThreeHorizon)
                    {
                        tileCountY = Mathf.CeilToInt((frameSize_.y - minSize.y) / tiledSize.y);
                        tiledSize.y = (frameSize_.y - minSize.y) / tileCountY;
                        // A vertical three-slice has one column of tiles as wide as the whole
                        // frame. If the frame does not exceed minSize on an axis, that count stays
                        // 0 and no tiles are drawn there.
                        if (slicedType_ == SlicedType.ThreeVertical)
                        {
                            tileCountX = 1;
                            tiledSize.x = frameSize_.x;
                        }
                    }
                }

                // The corners are drawn only for NineGrid. The top row sits at y -originSize.y and
                // the bottom row at -frameSize_.y. A slice whose rect equals default(Rect) is
                // skipped.
                if (slicedType_ == SlicedType.NineGrid)
                {
                    if (topLeft != default(Rect))
                    {
                        Rect rect = new Rect(0, -originSize.y, originSize.x, originSize.y);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(topLeft), color_);
                    }

                    if (topRight != default(Rect))
                    {
                        Rect rect = new Rect(frameSize_.x - originSize.z, -originSize.y, originSize.z, originSize.y);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(topRight), color_);
                    }

                    if (bottomLeft != default(Rect))
                    {
                        Rect rect = new Rect(0, -frameSize_.y, originSize.x, originSize.w);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(bottomLeft), color_);
                    }

                    if (bottomRight != default(Rect))
                    {
                        Rect rect = new Rect(frameSize_.x - originSize.z, -frameSize_.y, originSize.z, originSize.w);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(bottomRight), color_);
                    }
                }

                // With NineGrid tiling, the tiles stack upward starting from the top of the bottom
                // border. Otherwise one piece is stretched over the gap between the borders.
                // ThreeHorizon always takes the stretched branch, even when tiled_ is set.
                if (centerLeft != default(Rect) && slicedType_ != SlicedType.ThreeVertical)
                {
                    if(tiled_ && slicedType_ == SlicedType.NineGrid)
                    {
                        for (int j = 0; j < tileCountY; ++j)
                        {
                            Rect rect = new Rect(0, j * tiledSize.y - frameSize_.y + originSize.w, originSize.x, tiledSize.y);
                            mesh_.AddQuad(rect, slicedData_.RectToUV(centerLeft), color_);
                        }
                    }
                    else if (frameSize_.y > minSize.y)
                    {
                        Rect rect = new Rect(0, -frameSize_.y + originSize.w, originSize.x, frameSize_.y - minSize.y);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(centerLeft), color_);
                    }
                }

                // For ThreeVertical, originSize.x and minSize.x are 0, so this piece spans the
                // full frame width.
                if (topCenter != default(Rect) && slicedType_ != SlicedType.ThreeHorizon)
                {
                    if (tiled_ && slicedType_ == SlicedType.NineGrid)
                    {
                        for (int j = 0; j < tileCountX; ++j)
                        {

                            Rect rect = new Rect(originSize.x + j * tiledSize.x, -originSize.y, tiledSize.x, originSize.y);
                            mesh_.AddQuad(rect, slicedData_.RectToUV(topCenter), color_);
                        }

                    }
                    else if (frameSize_.x > minSize.x)
                    {
                        Rect rect = new Rect(originSize.x, -originSize.y, frameSize_.x - minSize.x, originSize.y);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(topCenter), color_);
                    }
                }

                // Mirrors the left edge, placed against the frame's right side.
                if (centerRight != default(Rect) && slicedType_ != SlicedType.ThreeVertical)
                {
                    if (tiled_ && slicedType_ == SlicedType.NineGrid)
                    {
                        for (int j = 0; j < tileCountY; ++j)
                        {
                            Rect rect = new Rect(frameSize_.x - originSize.z, -frameSize_.y + originSize.w + j * tiledSize.y, originSize.z, tiledSize.y);
                            mesh_.AddQuad(rect, slicedData_.RectToUV(centerRight), color_);
                        }
                    }
                    else if (frameSize_.y > minSize.y)
                    {
                        Rect rect = new Rect(frameSize_.x - originSize.z, -frameSize_.y + originSize.w, originSize.z, frameSize_.y - minSize.y);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(centerRight), color_);
                    }
                }

                // Bottom edge, aligned to -frameSize_.y, with the same tiled or stretched choice
                // as the top edge.
                if (bottomCenter != default(Rect) && slicedType_ != SlicedType.ThreeHorizon)
                {
                    if (tiled_ && slicedType_ == SlicedType.NineGrid)
                    {
                        for (int j = 0; j < tileCountX; ++j)
                        {
                            Rect rect = new Rect(originSize.x + j * tiledSize.x, -frameSize_.y, tiledSize.x, originSize.w);
                            mesh_.AddQuad(rect, slicedData_.RectToUV(bottomCenter), color_);
                        }
                    }
                    else if (frameSize_.x > minSize.x)
                    {
                        Rect rect = new Rect(originSize.x, -frameSize_.y, frameSize_.x - minSize.x, originSize.w);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(bottomCenter), color_);
                    }
                }

                // When tiled, the center fills a grid of tileCountX by tileCountY. For the
                // three-slice types the other count was forced to 1 above. The stretched center
                // needs a gap on both axes, which for the three-slice types only requires a
                // positive size on the unsliced axis.
                if (center != default(Rect))
                {
                    if (tiled_)
                    {
                        for (int i = 0; i < tileCountX; i++)
                        {
                            for (int j = 0; j < tileCountY; ++j)
                            {
                                Rect rectt = new Rect(originSize.x + i * tiledSize.x, -frameSize_.y + originSize.w + j * tiledSize.y, tiledSize.x, tiledSize.y);
                                mesh_.AddQuad(rectt, slicedData_.RectToUV(center), color_);
                            }
                        }
                    }
                    else if (frameSize_.x > minSize.x && frameSize_.y > minSize.y)
                    {
                        Rect rect = new Rect(originSize.x, -frameSize_.y + originSize.w, frameSize_.x - minSize.x, frameSize_.y - minSize.y);
                        mesh_.AddQuad(rect, slicedData_.RectToUV(center), color_);
                    }
                }
            }

            // When only bit 8 changed and the geometry was not rebuilt, the existing vertices are
            // recoloured instead.
            if (IsChanged(8) && !changed)
            {
                changed = true;
                mesh_.ChangeColor(this.color_);
            }

            // The mesh is uploaded once, after all quads or colour changes are in place.
            if (changed)
            {
                mesh_.UpdateMesh();
            }
        }

        /// <summary>
        /// Grows size to at least the slice borders and resets unifiedSize. NineGrid uses topLeft
        /// plus bottomRight: a size of (5,40) with corners 10x12 and 9x7 becomes (19,40).
        /// ThreeHorizon fixes the height to the left slice, and ThreeVertical fixes the width to
        /// the top slice.
        /// </summary>
        public override void MakePixelPerfect()
        {
            Vector2 sizee = size_;

            if (slicedData_ == null)
                return;

            var topLeft = slicedData_.GetSlicedRect(SpriteAlignment.TopLeft);
            var topCenter = slicedData_.GetSlicedRect(SpriteAlignment.TopCenter);
            var centerLeft = slicedData_.GetSlicedRect(SpriteAlignment.LeftCenter);
            var centerRight = slicedData_.GetSlicedRect(SpriteAlignment.RightCenter);
            var bottomRight = slicedData_.GetSlicedRect(SpriteAlignment.BottomRight);
            var bottomCenter = slicedData_.GetSlicedRect(SpriteAlignment.BottomCenter);
            switch (slicedType_)
            {
                case SlicedType.NineGrid:
                    Vector2 minsize = topLeft.size;
                    minsize += bottomRight.size;
                    sizee.x = Mathf.Max(sizee.x, minsize.x);
                    sizee.y = Mathf.Max(sizee.y, minsize.y);
                    size = sizee;
                    // Zeroes the screen-proportional part of the size, which UITextureAdapter adds
                    // as unifiedSize times the screen size.
                    unifiedSize = Vector2.zero;
                    break;
                case SlicedType.ThreeHorizon:
                    Vector2 minSiz = centerLeft.size;
                    minSiz.x += centerRight.size.x;
                    sizee.x = Mathf.Max(sizee.x, minSiz.x);
                    sizee.y = minSiz.y;
                    size = sizee;
                    unifiedSize = Vector2.zero;
                    break;
                case SlicedType.ThreeVertical:
                    Vector2 mniSize = topCenter.size;
                    mniSize.y += bottomCenter.size.y;
                    sizee.x = mniSize.x;
                    sizee.y = Mathf.Max(sizee.y, mniSize.y);
                    size = sizee;
                    unifiedSize = Vector2.zero;
                    break;
            }
        }
    }
}
