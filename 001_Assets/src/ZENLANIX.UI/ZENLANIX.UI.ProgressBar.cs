/*
 * Shows a fraction from 0 to 1 by scaling a slider node along one axis. Setters and SetProgress
 * store a clamped target value. UpdateRender moves the displayed value toward it, easing with
 * SmoothDamp when animation is on and the application is playing, and then applies it as the
 * slider's scaleSize. SetData accepts plain numbers or JSON values: whole numbers are read as
 * percentages and floating-point numbers as fractions.
 */
using ZENLANIX.UI;
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace ZENLANIX.UI
{
    /// <summary>
    /// UI UIProgressBar is a skinned control that displays the progress of an existing process.
    /// </summary>

    public class UIProgressBar : UIGroup
    {
        public enum Direction
        {
            Horizal,
            Vertical,
        }

        [SerializeField][HideInInspector] Direction mDirection;
        [SerializeField][HideInInspector] UINode mBk;
        [SerializeField][HideInInspector] UINode mSlice;

        [HideInInspector][SerializeField] bool animEffect_ = false;
        [HideInInspector][SerializeField] float value_ = 1f;

        /// <summary>
        /// currSpeed is the SmoothDamp velocity. frameValue_ is the value currently drawn.
        /// </summary>
        float currSpeed = 0;
        float frameValue_ = 1f;

        [SerializeField][HideInInspector] float animSpeed_ = 1.0f;

        [ExposeProperty("20_Progress Info", 0)]
        public UINode bgSprite
        {
            get
            {
                return mBk;
            }
            set
            {
                if (mBk != value)
                {
                    mBk = value;
                }
            }
        }

        [ExposeProperty("20_Progress Info", 1)]
        public UINode sliderSprite
        {
            get
            {
                return mSlice;
            }
            set
            {
                if (mSlice != value)
                {
                    mSlice = value;
                }
            }
        }

        [ExposeProperty("20_Progress Info", 2)]
        public Direction direction
        {
            get
            {
                return mDirection;
            }
            set
            {
                if (mDirection != value)
                {
                    mDirection = value;
                }
            }
        }

        public float sliderValue
        {
            get
            {
                return value_;
            }
            set
            {
                value_ = Mathf.Clamp01(value);
            }
        }

        [ExposeProperty("21_Progress Animation", 0)]
        public bool animEffect
        {
            get
            {
                return animEffect_;
            }
            set
            {
                animEffect_ = value;
            }
        }

        [ExposeProperty("21_Progress Animation", 1)]
        public float animSpeed
        {
            get
            {
                return animSpeed_;
            }
            set
            {
                // The minimum of 0.01 matters because UpdateRender divides by this value. A speed
                // of 2 gives a 0.5 second smooth time, and 0.01 gives 100 seconds.
                animSpeed_ = Mathf.Max(0.01f, value);
            }
        }

        /// <summary>
        /// The value is treated as a percentage, so 50 gives 0.5, and 150 or -10 are clamped to 1
        /// or 0.
        /// </summary>
        public void SetProgress(int val)
        {
            value_ = Mathf.Clamp01(val / 100.0f);
        }

        public void SetProgress(float val)
        {
            value_ = Mathf.Clamp01(val);
        }

        /// <summary>
        /// The axis that is not used is set to 1, so 0.3 on a horizontal bar gives (0.3, 1). With
        /// no slider node, nothing happens.
        /// </summary>
        void UpdateSlider(float val)
        {
            if (mSlice == null)
                return;

            Vector2 size = Vector2.one;
            if (mDirection == Direction.Horizal)
            {
                size.x = val;
                mSlice.scaleSize = size;
            }
            else
            {
                size.y = val;
                mSlice.scaleSize = size;
            }
        }

        /// <summary>
        /// Without animation, or in edit mode, the displayed value jumps straight to the target.
        /// The slider scale is written on every call.
        /// </summary>
        public override void UpdateRender()
        {
            if (frameValue_ != value_)
            {
                if (animEffect_ == true && Application.isPlaying)
                {
                    frameValue_ = Mathf.SmoothDamp(frameValue_, value_, ref currSpeed, 1.0f / animSpeed_);
                }
                else
                {
                    frameValue_ = value_;
                }
            }

            UpdateSlider(frameValue_);
        }

        /// <summary>
        /// A JValue is unwrapped to its inner value, and a null inner value counts as empty and is
        /// ignored. Newtonsoft stores JSON whole numbers as Int64, so 75 gives 75 percent. JSON
        /// decimals arrive as Double, so 0.75 also gives 75 percent. Other types, such as strings,
        /// are ignored.
        /// </summary>
        public override void SetData(object value)
        {
            if (value != null)
            {
                var type = Type.GetTypeCode(value.GetType());
                object v = value;

                if (type == TypeCode.Object && value is JValue)
                {
                    JValue jv = value as JValue;
                    v = jv.Value;
                    type = v != null ? Type.GetTypeCode(v.GetType()) : TypeCode.Empty;
                }

                switch (type)
                {
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                        // Convert.ToInt32 throws OverflowException for an Int64 or UInt32 outside
                        // the Int32 range.
                        SetProgress(Convert.ToInt32(v));
                        break;

                    case TypeCode.Double:
                    case TypeCode.Single:
                        SetProgress(Convert.ToSingle(v));
                        break;
                }
            }
        }
    }
}
