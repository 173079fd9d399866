/*
 * Animates the scaleSize of the UINode on the same object between two Vector2 values. Begin reads
 * the current scale as the start.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // Tweens the scaleSize of the node on its game object.
    public class UITweenScale : UITweener
    {
        public Vector2 from = Vector2.one;
        public Vector2 to = Vector2.one;

        public Vector2 value
        {
            get { return GetComponent<UINode>().scaleSize; }
            set { GetComponent<UINode>().scaleSize = value; }
        }

        protected override void OnUpdate(float factor, bool isFinished)
        {
            // This is a component-wise lerp: factor 0.25 from (1,1) to (2,2) gives (1.25,1.25).
            value = from * (1f - factor) + to * factor;
        }

        public static UITweenScale Begin(GameObject go, float duration, Vector2 scale)
        {
            UITweenScale comp = UITweener.Begin<UITweenScale>(go, duration);
            comp.from = comp.value;
            comp.to = scale;
            return comp;
        }
    }
}
