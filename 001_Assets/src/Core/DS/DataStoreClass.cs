/*
 * The typed object graph T serves as the store's data, so its fields, properties, lists and
 * dictionaries are reachable by path through the base class's walking. Every SetValue ends in
 * NotifyChanged, even when the parent was missing and nothing was written.
 */
using ZENLANIX.DS;

namespace FC.DS
{
    public class DataStoreClass<T> : DataStore
    {
        private T data_;

        public DataStoreClass(string id, T data)
            : base(id)
        {
            data_ = data;
        }

        public override object GetValue(string path)
        {
            var segs = ParsePath(path);
            return Walk(data_, segs, segs.Count);
        }

        public override void SetValue(string path, object value)
        {
            var segs = ParsePath(path);
            if (segs.Count == 0)
            {
                // An empty path replaces the whole object, converted to T.
                data_ = (T)ConvertTo(value, typeof(T));
            }
            else
            {
                // Unlike the JSON store, a missing intermediate step is not created and leaves the
                // data unchanged.
                object parent = Walk(data_, segs, segs.Count - 1);
                if (parent != null)
                {
                    SetChild(parent, segs[segs.Count - 1], value);
                    // For a struct T the parent is a boxed copy of data_, so it must be stored
                    // back; for a class it is the same object.
                    if (segs.Count == 1)
                        data_ = (T)parent;
                }
            }
            NotifyChanged(path);
        }
    }
}
