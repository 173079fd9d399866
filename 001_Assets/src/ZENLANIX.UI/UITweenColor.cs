/*
 * Animates the color of the UINode on the same object. Each update lerps all four channels, alpha
 * included, from from to to by the tweener's factor. Begin starts from the node's current color.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // Tweens the color of the node on its game object.
    public class UITweenColor : UITweener
    {
        public Color from = Color.white;
        public Color to = Color.white;

        public Color value
        {
            get { return GetComponent<UINode>().color; }
            set { GetComponent<UINode>().color = value; }
        }

        protected override void OnUpdate(float factor, bool isFinished)
        {
            value = new Color(Mathf.Lerp(from.r, to.r, factor), Mathf.Lerp(from.g, to.g, factor), Mathf.Lerp(from.b, to.b, factor), Mathf.Lerp(from.a, to.a, factor));
        }

        public static UITweenColor Begin(GameObject go, float duration, Color color)
        {
            UITweenColor comp = UITweener.Begin<UITweenColor>(go, duration);
            // This is read after UITweener.Begin has reset the factor, so the fade starts from
            // whatever color is showing now rather than the field default.
            comp.from = comp.value;
            comp.to = color;
            return comp;
        }
    }
}
