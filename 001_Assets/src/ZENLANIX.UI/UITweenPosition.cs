/*
 * Moves a UINode's place as one Vector4: x and y carry position, and z and w carry
 * unifiedPosition, so both parts move in the same tween. The value setter splits the vector back
 * into the two Vector2 properties. Begin starts from the node's current place.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // Tweens the node's place: x, y = position, z, w = unifiedPosition.
    public class UITweenPosition : UITweener
    {
        public Vector4 from = Vector4.zero;
        public Vector4 to = Vector4.zero;

        public Vector4 value
        {
            get
            {
                UINode node = GetComponent<UINode>();
                return new Vector4(node.position.x, node.position.y, node.unifiedPosition.x, node.unifiedPosition.y);
            }
            set
            {
                UINode node = GetComponent<UINode>();
                node.position = new Vector2(value.x, value.y);
                node.unifiedPosition = new Vector2(value.z, value.w);
            }
        }

        protected override void OnUpdate(float factor, bool isFinished)
        {
            // Each component is lerped on its own. For example, factor 0.5 from (0,0,0,0) to
            // (100,0,0.5,0) gives position (50,0) and unifiedPosition (0.25,0).
            value = new Vector4(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor), Mathf.Lerp(from.w, to.w, factor));
        }

        public static UITweenPosition Begin(GameObject go, float duration, Vector4 pos)
        {
            UITweenPosition comp = UITweener.Begin<UITweenPosition>(go, duration);
            comp.from = comp.value;
            comp.to = pos;
            return comp;
        }
    }
}
