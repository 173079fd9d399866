/*
 * Each frame it reads the mouse position and the left button. A press picks the topmost hit node
 * and marks it hovered, pressed and selected. While the button is held, movement past
 * dragThreshold becomes OnDragStart and then per-frame OnDrag deltas. A release sends OnPress
 * false, then OnDrop to the node under the pointer after a drag, or OnClick and maybe
 * OnDoubleClick when released on the pressed node. With nothing pressed, pointer moves only update
 * the hovered node. All static state is shared by every UICamera.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // The input path of the UI: finds the topmost clickable node under the mouse/touch point and sends it
    // OnHover, OnPress, OnSelect, OnClick, OnDoubleClick, OnDrag and OnDrop (and a copy to genericEventHandler).
    public class UICamera : MonoBehaviour
    {
        public enum EventType
        {
            UI,
            World,
        }

        public EventType eventType = EventType.UI;
        /// <summary>
        /// -1 sets every bit, so by default colliders on all layers are tested by OverlapPointAll.
        /// </summary>
        public int eventReceiverMask = -1;
        /// <summary>
        /// Compared against the straight-line screen distance from the press point, in pixels.
        /// </summary>
        public float dragThreshold = 5f;
        /// <summary>
        /// The gap allowed between two clicks on the same node, in unscaled real-time seconds.
        /// </summary>
        public float doubleClickTime = 0.25f;

        public static GameObject genericEventHandler;
        public static GameObject scaleEventObject;
        public static GameObject hoveredObject;
        public static Vector3 lastTouchPosition;

        private static GameObject selected_;

        private GameObject pressed_;
        private Vector3 pressPosition_;
        private bool dragging_;
        private GameObject lastClicked_;
        private float lastClickTime_;

        public static GameObject selectedObject
        {
            get { return selected_; }
            set
            {
                // Setting the same object again sends nothing. Otherwise the old node gets
                // OnSelect false before the new one gets OnSelect true, and assigning null only
                // deselects.
                if (selected_ == value) return;
                if (selected_ != null) Notify(selected_, "OnSelect", false);
                selected_ = value;
                if (selected_ != null) Notify(selected_, "OnSelect", true);
            }
        }

        public static void Notify(GameObject go, string funcName, object obj)
        {
            if (go == null) return;
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
            // The handler is skipped when it is the target itself, so it never gets the same
            // message twice.
            if (genericEventHandler != null && genericEventHandler != go)
            {
                genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
            }
        }

        // The clickable node under a screen point: of the colliders there, the one whose node is drawn on top.
        public GameObject Raycast(Vector3 screenPos)
        {
            Vector3 world = camera.ScreenToWorldPoint(screenPos);
            Collider2D[] hits = Physics2D.OverlapPointAll(new Vector2(world.x, world.y), eventReceiverMask);
            GameObject best = null;
            int bestLayer = int.MinValue;
            float bestZ = float.MaxValue;
            foreach (Collider2D hit in hits)
            {
                UINode node = hit.gameObject.GetComponent<UINode>();
                // A node that rejects the point through HitCheck is skipped. A collider without a
                // UINode is kept at the lowest layer, so any node with a higher frameLayer beats
                // it.
                if (node != null && !node.HitCheck(screenPos)) continue;
                int layer = node != null ? node.frameLayer : int.MinValue;
                float z = hit.transform.position.z;
                // A higher frameLayer wins. Ties go to the smaller z, and the first hit is always
                // taken to seed the comparison.
                if (best == null || layer > bestLayer || (layer == bestLayer && z < bestZ))
                {
                    best = hit.gameObject;
                    bestLayer = layer;
                    bestZ = z;
                }
            }
            return best;
        }

        void Update()
        {
            Vector3 pos = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                pressPosition_ = pos;
                // Moving lastTouchPosition to the press point keeps the drag block below from
                // firing on the press frame.
                lastTouchPosition = pos;
                dragging_ = false;
                pressed_ = Raycast(pos);
                SetHovered(pressed_);
                if (pressed_ != null) Notify(pressed_, "OnPress", true);
                // A press that hits nothing sets selection to null, which deselects the previous
                // node.
                selectedObject = pressed_;
            }
            else if (pressed_ == null && pos != lastTouchPosition)
            {
                lastTouchPosition = pos;
                SetHovered(Raycast(pos));
            }

            if (pressed_ != null && pos != lastTouchPosition)
            {
                // The delta is this frame's move only, not the distance from the press point.
                Vector2 delta = pos - lastTouchPosition;
                lastTouchPosition = pos;
                // For example, pressing at (100,100) and moving to (103,104) is a distance of
                // exactly 5, so no drag starts. A move to (104,105) gives about 6.4, which sends
                // OnDragStart and then OnDrag with (1,1).
                if (!dragging_ && (pos - pressPosition_).magnitude > dragThreshold)
                {
                    dragging_ = true;
                    Notify(pressed_, "OnDragStart", null);
                }
                if (dragging_) Notify(pressed_, "OnDrag", delta);
            }

            if (Input.GetMouseButtonUp(0) && pressed_ != null)
            {
                GameObject pressed = pressed_;
                // pressed_ is cleared before anything else, so hover tracking resumes on the next
                // frame.
                pressed_ = null;
                GameObject over = Raycast(pos);
                // The hover is updated before OnPress false is sent, so receivers of that message
                // see the node under the release point in hoveredObject.
                SetHovered(over);
                Notify(pressed, "OnPress", false);
                if (dragging_)
                {
                    if (over != null) Notify(over, "OnDrop", pressed);
                }
                else if (over == pressed)
                {
                    Notify(pressed, "OnClick", null);
                    // The time is recorded after every click, so a quick third click on the same
                    // node sends another OnDoubleClick.
                    if (lastClicked_ == pressed && UnityEngine.Time.realtimeSinceStartup - lastClickTime_ < doubleClickTime)
                    {
                        Notify(pressed, "OnDoubleClick", null);
                    }
                    lastClicked_ = pressed;
                    lastClickTime_ = UnityEngine.Time.realtimeSinceStartup;
                }
                dragging_ = false;
            }
        }

        private static void SetHovered(GameObject go)
        {
            if (hoveredObject == go) return;
            if (hoveredObject != null) Notify(hoveredObject, "OnHover", false);
            hoveredObject = go;
            if (hoveredObject != null) Notify(hoveredObject, "OnHover", true);
        }
    }
}
