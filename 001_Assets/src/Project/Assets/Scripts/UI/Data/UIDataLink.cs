/*
 * Binds a UI node to a value in a data store: when the store changes, the value at this link's
 * path is read and handed to an empty virtual hook for subclasses to render.
 */
namespace ZENLANIX.UI {
    using UnityEngine;
    using ZENLANIX;
    using ZENLANIX.DS;

    public class UIDataLink : DataSubscriber {
        private EventEmitter actions_ = new EventEmitter();

        protected UIDataLink() {
        }

        public EventEmitter actions {
            get { return actions_; }
            set { actions_ = value; }
        }

        /// <summary>
        /// Resolves the value at this link's path, so the object overload receives only that value.
        /// </summary>
        public override void OnDataChanged(DataStore ds) {
            object data = ds.GetValue(dataPath_);
            OnDataChanged(data);
        }

        public virtual void OnDataChanged(object data) {
        }

        /// <summary>
        /// Feeds a value through the same hook without reading the store.
        /// </summary>
        public void Sync(object data) {
            OnDataChanged(data);
        }

        /// <summary>
        /// Reuses a link already on the node or adds one, then sets its store ID and path before
        /// calling Sync.
        /// </summary>
        public static UIDataLink Link(UINode go, string dsID, string path) {
            UIDataLink link = go.GetComponent<UIDataLink>();
            if (link == null) {
                link = go.gameObject.AddComponent<UIDataLink>();
            }

            link.dataStoreID = dsID;
            link.dataPath = path;

            link.Sync();

            return link;
        }
    }
}
