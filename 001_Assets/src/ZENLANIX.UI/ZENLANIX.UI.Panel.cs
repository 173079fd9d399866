/*
 * A container group whose children can be dragged as one block, with an eased snap back when the
 * content leaves the frame. OnDrag adds scaled pointer movement to a shared offset, and
 * UpdateChildren passes that offset to each child. Once the children are updated and the panel is
 * not pressed, updatePostChild compares the children's bounds with the frame rect and eases the
 * offset back. It also sets fit_, which OnDrag consults when notDragWhenFit_ is on.
 * GetScrollPosition and GetScrollSize report the same bounds.
 */
using ZENLANIX.UI;
using UnityEngine;

namespace ZENLANIX.UI
{
    /// <summary>
    /// Class to show one panel of UI.
    /// Attached to the root of Panel.
    /// </summary>
    [ExecuteInEditMode]
    public class UIPanel : UIGroup
    {
		/// <summary>
		/// This is the SmoothDamp smooth time, in seconds, for the snap back.
		/// </summary>
		private const float smoothTime_ = 0.2f;


        [HideInInspector][SerializeField] protected bool dragPanel_ = false;
        [HideInInspector][SerializeField] protected Vector2 dragSpeed_ = Vector2.one;

        [SerializeField][HideInInspector] protected bool notDragWhenFit_ = true;

        /// <summary>
        /// The drag displacement that UpdateChildren passes to every child.
        /// </summary>
        Vector2 offset_ = Vector2.zero;
        bool fit_ = false;

        /// <summary>
        /// SmoothDamp velocities, one per axis, kept between frames so the easing is continuous.
        /// </summary>
        float tempSpeedX_ = 0;
        float tempSpeedY_ = 0;

        [ExposeProperty("20_PanelInfo", 1)]
        public bool dragPanel
        {
            get
            {
                return dragPanel_;
            }

            // Turning drag on also turns on the base click_ and clip_ flags. Turning it off clears
            // the offset.
            set
            {
                if (value)
                {
                    if(!click_)
                        click_ = true;
                    if (!clip_)
                        clip_ = true;
                }
                else
                {
                    offset_ = Vector2.zero;
                }
                dragPanel_ = value;
            }
        }
        [ExposeProperty("20_PanelInfo", 2)]
        public bool notDragWhenFit
        {
            get
            {
                return notDragWhenFit_;
            }

            set
            {
                notDragWhenFit_ = value;
            }
        }

        [ExposeProperty("20_PanelInfo", 3)]
        public Vector2 dragSpeed
        {
            get
            {
                return dragSpeed_;
            }

            set
            {
                dragSpeed_ = value;
            }
        }

        /// <summary>
        /// It is recomputed only while drag is enabled and the panel is not pressed.
        /// </summary>
        public bool fit
        {
            get
            {
                return fit_;
            }
        }

        /// <summary>
        /// The y movement is flipped, divided by pixel density and scaled per axis. For example,
        /// delta (10, 4) with density 2 and speed (1, 0) adds (5, 0), so the panel moves only
        /// horizontally.
        /// </summary>
        public override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);
            if (dragPanel_ == false)
                return;

            if (notDragWhenFit_ == true && fit_ == true)
                return;

            delta.y *= -1;
            delta /= UIScreen.PixelDensity;
            delta.Scale(dragSpeed_);
            offset_ += delta;
        }

        public void Reset()
        {
            offset_ = Vector2.zero;
        }

        public bool IsOffsetZero()
        {
            return offset_ == Vector2.zero;
        }

        public override void UpdateChildren()
        {
            foreach (var item in children_)
            {
                item.UpdateNode(false, changed_, offset_);
            }
        }

        /// <summary>
        /// The frame rect is built in local space from the pivot, so a 200x100 frame with pivot
        /// (0.5, 0.5) starts at (-100, -50). The result is the content origin minus the frame
        /// corner on the chosen axis, and the other axis is 0.
        /// </summary>
        public override Vector2 GetScrollPosition(bool horizal)
        {
            Rect parentRect = UITools.CaculateChildrenSize(this);

            Rect bkr;
            bkr = new Rect();
            bkr.width = frameSize.x;
            bkr.height = frameSize.y;
            Vector2 corner = -pivot_;
            corner.Scale(frameSize_);
            bkr.x = corner.x;
            bkr.y = corner.y;


            Vector2 pos = Vector2.zero;

            if (horizal)
            {
                pos.x = parentRect.position.x - bkr.position.x;
            }
            else
            {
                pos.y = parentRect.position.y - bkr.position.y;
            }

            return pos;
        }

        public override Vector2 GetScrollSize()
        {
            return UITools.CaculateChildrenSize(this).size;
        }

        /// <summary>
        /// This is skipped while the panel is pressed, so the user's drag is not resisted. Each
        /// test finds content shifted past one edge while its opposite edge is inside the frame,
        /// and eases the offset to line up that edge. For example, frame xMax 100 and content xMax
        /// 80 move the target up by 20.
        /// </summary>
        public override void updatePostChild()
        {
            if (dragPanel_ == true && isPressed_ == false)
            {
                Rect parentRect = UITools.CaculateChildrenSize(this);

                Rect bkr;
                bkr = new Rect();
                bkr.width = frameSize.x;
                bkr.height = frameSize.y;
                Vector2 corner = -pivot_;
                corner.Scale(frameSize_);
                bkr.x = corner.x;
                bkr.y = corner.y;

                fit_ = true;
                if (parentRect.xMin < bkr.xMin && parentRect.xMax < bkr.xMax)
                {
                    float y = offset_.x + bkr.xMax - parentRect.xMax;
                    offset_.x = Mathf.SmoothDamp(offset_.x, y, ref tempSpeedX_, smoothTime_);
                    fit_ = false;
                }

                if (parentRect.xMax > bkr.xMax && parentRect.xMin > bkr.xMin)
                {
                    float x = offset_.x - parentRect.xMin + bkr.xMin;
                    offset_.x = Mathf.SmoothDamp(offset_.x, x, ref tempSpeedX_, smoothTime_);
                    fit_ = false;
                }

                if (parentRect.yMin < bkr.yMin && parentRect.yMax < bkr.yMax)
                {
                    float x = offset_.y + bkr.yMax - parentRect.yMax;
                    offset_.y = Mathf.SmoothDamp(offset_.y, x, ref tempSpeedY_, smoothTime_);
                    fit_ = false;
                }

                if (parentRect.yMax > bkr.yMax && parentRect.yMin > bkr.yMin)
                {
                    float x = offset_.y - parentRect.yMin + bkr.yMin;
                    offset_.y = Mathf.SmoothDamp(offset_.y, x, ref tempSpeedY_, smoothTime_);
                    fit_ = false;
                }

                // Content larger than the frame on an axis with nonzero speed can still be
                // scrolled, so the panel does not count as fitting.
                if (parentRect.width > bkr.width && dragSpeed_.x != 0)
                {
                    fit_ = false;
                }

                if (parentRect.height > bkr.height && dragSpeed_.y != 0)
                {
                    fit_ = false;
                }
            }
        }
    }
}
