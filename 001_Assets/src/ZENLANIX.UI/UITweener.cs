/*
 * Base of the node tweens. While the component is enabled, Update moves a private factor by
 * deltaTime/duration in the current direction and folds it into 0 to 1 according to style. Sample
 * then clamps the factor and hands it to the subclass OnUpdate. A Once run stops at whichever end
 * it reaches: it disables itself and then calls finishedFunction. Play re-enables the tween in a
 * direction without moving the factor. Begin adds or reuses the component and resets it to a
 * forward Once run from 0.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // Base of the tweens: while enabled it moves its factor over duration (forward or back) and samples the value.
    public abstract class UITweener : MonoBehaviour
    {
        public enum Style
        {
            Once,
            Loop,
            PingPong,
        }

        public delegate void FinishedFunction();

        public Style style = Style.Once;
        public float duration = 1f;
        public FinishedFunction finishedFunction;

        private float factor_ = 0f;
        private float direction_ = 1f;

        void Update()
        {
            // A duration of zero or less jumps the whole way in one frame, so a Once tween
            // finishes on its first Update.
            float delta = duration > 0f ? UnityEngine.Time.deltaTime / duration : 1f;
            factor_ += delta * direction_;
            bool finished = false;
            if (style == Style.Loop)
            {
                // Loop keeps only the fractional part: 1.2 becomes 0.2, and a backward run at -0.3
                // becomes 0.7.
                if (factor_ > 1f) factor_ -= Mathf.Floor(factor_);
                else if (factor_ < 0f) factor_ += Mathf.Ceil(-factor_);
            }
            else if (style == Style.PingPong)
            {
                // PingPong reflects the overshoot and turns around: 1.2 becomes 0.8 heading back,
                // and -0.1 becomes 0.1 heading forward.
                if (factor_ > 1f) { factor_ = 2f - factor_; direction_ = -direction_; }
                else if (factor_ < 0f) { factor_ = -factor_; direction_ = -direction_; }
            }
            else if (factor_ >= 1f || factor_ <= 0f)
            {
                // Once clamps to the end it reached, 1 going forward or 0 in reverse.
                factor_ = Mathf.Clamp01(factor_);
                finished = true;
            }
            Sample(factor_, finished);
            if (finished)
            {
                // The tween is disabled before the callback runs, so a callback that calls Play
                // re-enables it.
                enabled = false;
                if (finishedFunction != null) finishedFunction();
            }
        }

        public void Sample(float factor, bool isFinished)
        {
            OnUpdate(Mathf.Clamp01(factor), isFinished);
        }

        protected abstract void OnUpdate(float factor, bool isFinished);

        public void Play(bool forward)
        {
            direction_ = forward ? 1f : -1f;
            enabled = true;
        }

        public void Play()
        {
            Play(true);
        }

        public void PlayForward()
        {
            Play(true);
        }

        public void PlayReverse()
        {
            Play(false);
        }

        public void ResetToBeginning()
        {
            // The start depends on the current direction, so call this after Play(false) to rewind
            // to 1.
            factor_ = direction_ > 0f ? 0f : 1f;
            Sample(factor_, false);
        }

        public static T Begin<T>(GameObject go, float duration) where T : UITweener
        {
            T comp = go.GetComponent<T>();
            if (comp == null) comp = go.AddComponent<T>();
            comp.style = Style.Once;
            comp.duration = duration;
            comp.factor_ = 0f;
            comp.direction_ = 1f;
            comp.enabled = true;
            return comp;
        }
    }
}
