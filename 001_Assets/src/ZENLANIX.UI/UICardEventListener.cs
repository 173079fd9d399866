/*
 * Builds card dragging on top of UIEventListener's message handlers. The first OnDrag that
 * UICamera sends after its threshold starts the card drag, and every OnDrag moves it. Releasing
 * the press ends it with onDropCard.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // A listener for a draggable card: a drag after a press starts, moves and (on release) drops the card.
    public class UICardEventListener : UIEventListener
    {
        public VoidDelegate onDragStartCard;
        public VectorDelegate onDragingCard;
        public ObjectDelegate onDropCard;

        private bool dragging_ = false;

        protected override void OnPress(bool isPressed)
        {
            base.OnPress(isPressed);
            // UICamera sends OnPress false only after it has raycast the release point, so
            // hoveredObject names the node under the drop. Handlers of base onPress run before
            // onDropCard.
            if (!isPressed && dragging_)
            {
                dragging_ = false;
                if (onDropCard != null) onDropCard(gameObject, UICamera.hoveredObject);
            }
        }

        protected override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);
            // onDragStartCard fires once per drag and always before the first onDragingCard of
            // that drag.
            if (!dragging_)
            {
                dragging_ = true;
                if (onDragStartCard != null) onDragStartCard(gameObject);
            }
            if (onDragingCard != null) onDragingCard(gameObject, delta);
        }

        public override void ClearAll()
        {
            base.ClearAll();
            onDragStartCard = null;
            onDragingCard = null;
            onDropCard = null;
        }

        /// <summary>
        /// Because UIEventListener.Get's GetComponent also finds this subclass, both Get methods
        /// return an existing card listener rather than adding a second component.
        /// </summary>
        public static new UICardEventListener Get(GameObject go)
        {
            UICardEventListener listener = go.GetComponent<UICardEventListener>();
            if (listener == null) listener = go.AddComponent<UICardEventListener>();
            return listener;
        }
    }
}
