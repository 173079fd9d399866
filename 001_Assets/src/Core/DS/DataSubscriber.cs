/*
 * The inspector fields are copied into working fields only by Sync, so later edits to them take
 * effect at the next Sync. OnDisable unsubscribes and marks the component detached. OnEnable then
 * resubscribes and pushes the store again, so changes missed while disabled are seen. Subclasses
 * override OnDataChanged and read dataObject.
 */
using UnityEngine;

namespace ZENLANIX.DS
{
    // Binds a component to (dataStoreID, dataPath): Sync() subscribes and pushes the current value.
    public class DataSubscriber : MonoBehaviour
    {
        public string dataStoreID;
        public string dataPath;
        protected string dataStoreID_;
        protected string dataPath_;
        private DataStore store_;
        /// <summary>
        /// True only after OnDisable dropped an existing subscription, so a component that was
        /// never bound does not resubscribe in OnEnable.
        /// </summary>
        private bool detached_;

        protected object dataObject
        {
            // The value is read from the store on every access, with no caching.
            get { return store_ == null ? null : store_.GetValue(dataPath_); }
        }

        public virtual void OnDataChanged(DataStore ds)
        {
        }

        public void Sync()
        {
            dataStoreID_ = dataStoreID;
            dataPath_ = dataPath;
            DataStore ds = Facade.Instance.dataStoreManager.GetDataStore(dataStoreID_);
            // With no store under that id, the previous binding stays as it was.
            if (ds == null)
            {
                Debug.LogWarning("DataSubscriber: no data store " + dataStoreID_);
                return;
            }
            SetEventListener(ds, dataPath_);
            OnDataChanged(ds);
        }

        public void SetEventListener(DataStore ds, string path)
        {
            // Switching stores unsubscribes from the old one; rebinding to the same store adds no
            // duplicate, because AddSubscriber checks first.
            if (store_ != null && store_ != ds)
                store_.RemoveSubscriber(this);
            store_ = ds;
            dataPath_ = path;
            detached_ = false;
            if (ds != null)
                ds.AddSubscriber(this);
        }

        public virtual void OnEnable()
        {
            if (detached_ && store_ != null)
            {
                detached_ = false;
                store_.AddSubscriber(this);
                OnDataChanged(store_);
            }
        }

        public virtual void OnDisable()
        {
            if (store_ != null)
            {
                store_.RemoveSubscriber(this);
                detached_ = true;
            }
        }
    }
}
