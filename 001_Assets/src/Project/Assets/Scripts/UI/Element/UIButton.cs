/*
 * Sprite button that changes its displayed sprite with its state: normal, hover, pressed or
 * disabled. Pressing, hovering and the isEnabled setter change the state property, which calls
 * OnStateChange to pick the sprite and SetSprite to apply it. lockDisable freezes the state so
 * that nothing else can change it. Clicks also emit a "PlaySFX" event through the facade emitter.
 */
namespace ZENLANIX.UI {
    using UnityEngine;
	using ZENLANIX;

    [ExecuteInEditMode]
    public class UIButton : UISprite
    {
        protected enum State {
            Normal,
            Hover,
            Pressed,
            Disabled,
            Checked,
        }
        
        [SerializeField]
        [HideInInspector]
        protected Sprite hoverSprite_ = null;
        [SerializeField]
        [HideInInspector]
        protected Sprite pressedSprite_ = null;
        [SerializeField]
        [HideInInspector]
        protected Sprite disabledSprite_ = null;

        protected State state_ = State.Normal;

        protected bool mLockDisable = false;

        public UIButton()
        {
        }

        [ExposeProperty("Sprite Image", 1, 0)]
        public virtual Sprite hoverSprite {
            get { return hoverSprite_; }
            // Reassigning the current state re-applies the sprites, so a new sprite for the
            // current state shows at once, unless the state is locked.
            set {
                hoverSprite_ = value;
                state = state_;
            }
        }

        [ExposeProperty("Sprite Image", 2, 0)]
        public virtual Sprite pressedSprite {
            get { return pressedSprite_; }
            set {
                pressedSprite_ = value;
                state = state_;
            }
        }

        [ExposeProperty("Sprite Image", 3, 0)]
        public virtual Sprite disabledSprite {
            get { return disabledSprite_; }
            set {
                disabledSprite_ = value;
                state = state_;
            }
        }

        protected State state {
            get { return state_; }
            set {
                // While the state is locked, every assignment is ignored, including hover and
                // press changes.
                if (mLockDisable) {
                    return;
                }

                state_ = value;
                OnStateChange();
            }
        }

        protected virtual void OnStateChange() {
            // Checked has no case, so entering it leaves the current sprite in place.
            switch (state_) {
            case State.Normal:
                SetSprite(sprite_);
                break;
            case State.Hover:
                SetSprite(hoverSprite_);
                break;
            case State.Pressed:
                SetSprite(pressedSprite_);
                break;
            case State.Disabled:
                SetSprite(disabledSprite_);
                break;
            }
        }

        protected void SetSprite(Sprite sp) {
            // Assigning the same sprite does nothing; a new sprite marks change flag 1024u and,
            // unless keepSize_ is set, calls MakePixelPerfect.
            if (frameSprite_ != sp) {
                frameSprite_ = sp;
                SetChanged(1024u);

                if (!keepSize_) {
                    MakePixelPerfect();
                }
            }
        }

        public bool isEnabled {
            // A disabled component reports false whatever the value of click.
            get {
                if (!enabled) {
                    return false;
                }

                return click;
            }
            set {
                // Sets click and the matching state together; enabling always returns the button
                // to Normal.
                click = value;
                state = value ? State.Normal : State.Disabled;
            }
        }

        public override void Start() {
            base.Start();

            // Shows the disabled sprite from the start when the button begins disabled.
            if (!isEnabled) {
                state = State.Disabled;
            }
        }

        protected virtual void OnHover(bool isOver) {
            if (isEnabled) {
                state = isOver ? State.Hover : State.Normal;
            }
        }

        public override void OnPress(bool isPressed) {
            // Base handling runs first; the sprite follows presses only while the button is
            // enabled.
            base.OnPress(isPressed);
            if (isEnabled) {
                if (isPressed) {
                    state = State.Pressed;
                } else {
                    state = State.Normal;
                }
            }
        }

        public bool lockDisable {
            get { return mLockDisable; }
            set {
                // The lock is cleared first so that the state assignment goes through, and the new
                // lock value is stored afterwards: true shows Disabled and freezes it, false
                // restores Normal.
                mLockDisable = false;
                if (value) {
                    state = State.Disabled;
                } else {
                    state = State.Normal;
                }
                mLockDisable = value;
            }
        }

        public override void OnClick() {
            base.OnClick();
            Facade.Instance.emitter.Emit("PlaySFX", "UI/Button/Tap");
        }
    }
}
