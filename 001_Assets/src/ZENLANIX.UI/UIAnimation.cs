using UnityEngine;

namespace ZENLANIX.UI
{
    // A timed UI animation: plays for its length when enabled or on Play(), then calls finishFunction
    // and sends AnimationEnd(clipName) to its node, as the clip's end event does.
    public class UIAnimation : MonoBehaviour
    {
        public delegate void FinishFunction();

        [SerializeField, HideInInspector]
        protected string clipName_ = string.Empty;

        [SerializeField, HideInInspector]
        protected float length_ = 1f;

        [SerializeField, HideInInspector]
        protected bool playAutomatically_ = true;

        public FinishFunction finishFunction;

        private bool playing_ = false;
        private float time_ = 0f;

        public void Play()
        {
            playing_ = true;
            time_ = 0f;
        }

        void OnEnable()
        {
            if (playAutomatically_) Play();
        }

        void Update()
        {
            if (!playing_) return;
            time_ += UnityEngine.Time.deltaTime;
            if (time_ < length_) return;
            playing_ = false;
            if (finishFunction != null) finishFunction();
            gameObject.SendMessage("AnimationEnd", string.IsNullOrEmpty(clipName_) ? gameObject.name : clipName_, SendMessageOptions.DontRequireReceiver);
        }
    }
}
