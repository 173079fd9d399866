/*
 * A JSON token tree is the store's data. Writes build any missing or non-container step as an
 * array or object, chosen by whether the following segment is an index, while reads return null at
 * the first missing step.
 */
using Newtonsoft.Json.Linq;
using ZENLANIX.DS;

namespace FC.DS
{
    public class DataStoreJson : DataStore
    {
        private JToken data_;

        public DataStoreJson(string id, JToken data)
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
                // An empty path replaces the root through ToToken, so JSON text arrives as a tree.
                data_ = ToToken(value);
            }
            else
            {
                // For example, SetValue("items[2].count", 5) on an empty store creates a JObject
                // root. It then creates an array under "items", pads indexes 0 and 1 with nulls,
                // and places an object holding count 5 at index 2.
                if (!(data_ is JContainer))
                    data_ = segs[0] is int ? (JToken)new JArray() : new JObject();
                JToken node = data_;
                for (int i = 0; i < segs.Count - 1; ++i)
                {
                    // An existing scalar at an intermediate step is replaced by a container.
                    var next = Child(node, segs[i]) as JToken;
                    if (!(next is JContainer))
                    {
                        next = segs[i + 1] is int ? (JToken)new JArray() : new JObject();
                        SetChild(node, segs[i], next);
                        // The token is read back so that node is the one now held under segs[i].
                        next = Child(node, segs[i]) as JToken;
                    }
                    node = next;
                }
                SetChild(node, segs[segs.Count - 1], value);
            }
            NotifyChanged(path);
        }
    }
}
