/*
 * Each handler method is reached by name through SendMessage. UICamera sends OnClick, OnHover,
 * OnPress and the others, and UIInput sends OnSubmit. A handler calls its delegate field when one
 * is set. Get adds the component on demand, and ClearAll drops every callback together with
 * parameter.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // Turns the events UICamera (and UINode) send to a game object into delegate calls.
    public class UIEventListener : MonoBehaviour
    {
        /// <summary>
        /// Assigning a handler with = replaces the one before it, while += chains another onto the
        /// same field.
        /// </summary>
        public delegate void VoidDelegate(GameObject go);
        public delegate void BoolDelegate(GameObject go, bool state);
        public delegate void FloatDelegate(GameObject go, float delta);
        public delegate void VectorDelegate(GameObject go, Vector2 delta);
        public delegate void DeltaDelegate(Vector2 delta);
        public delegate void ObjectDelegate(GameObject go, GameObject draggedObject);
        public delegate void StringDelegate(string name);

        public object parameter;

        public VoidDelegate onSubmit;
        public VoidDelegate onClick;
        public VoidDelegate onDoubleClick;
        public BoolDelegate onHover;
        public BoolDelegate onPress;
        public BoolDelegate onSelect;
        public VectorDelegate onDrag;
        public DeltaDelegate onDrag1;
        public ObjectDelegate onDrop;
        public FloatDelegate onEnlager;
        public FloatDelegate onLessen;
        public StringDelegate onAnimationEnd;

        /// <summary>
        /// These method names must match the strings passed to SendMessage exactly. Renaming one
        /// silently stops its events, because the messages are sent with DontRequireReceiver.
        /// </summary>
        protected virtual void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
        protected virtual void OnClick() { if (onClick != null) onClick(gameObject); }
        protected virtual void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
        protected virtual void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
        protected virtual void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
        protected virtual void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
        protected virtual void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }
        protected virtual void OnEnlager(float delta) { if (onEnlager != null) onEnlager(gameObject, delta); }
        protected virtual void OnLessen(float delta) { if (onLessen != null) onLessen(gameObject, delta); }
        protected virtual void OnAnimationEnd(string name) { if (onAnimationEnd != null) onAnimationEnd(name); }

        /// <summary>
        /// A drag reports to both fields: onDrag gets the object and the delta, onDrag1 the delta
        /// only.
        /// </summary>
        protected virtual void OnDrag(Vector2 delta)
        {
            if (onDrag != null) onDrag(gameObject, delta);
            if (onDrag1 != null) onDrag1(delta);
        }

        /// <summary>
        /// Leaves the component in place with no callbacks or parameter, so a reused object can't
        /// call earlier handlers.
        /// </summary>
        public virtual void ClearAll()
        {
            parameter = null;
            onSubmit = null;
            onClick = null;
            onDoubleClick = null;
            onHover = null;
            onPress = null;
            onSelect = null;
            onDrag = null;
            onDrag1 = null;
            onDrop = null;
            onEnlager = null;
            onLessen = null;
            onAnimationEnd = null;
        }

        /// <summary>
        /// Returns the same component on later calls and adds one only the first time. go must not
        /// be null.
        /// </summary>
        public static UIEventListener Get(GameObject go)
        {
            UIEventListener listener = go.GetComponent<UIEventListener>();
            if (listener == null) listener = go.AddComponent<UIEventListener>();
            return listener;
        }
    }
}
