/*
 * Initialize registers an empty JSON store for each store id in the config and listens for
 * "OnNetEvent" on the shared emitter. HttpEndPoint raises that event for each event in a reply
 * whose request has no action callback of its own. Only ids declared in the config are written
 * from the network, and their positive versions are kept so that requests can send them back. A
 * write to an unknown id through SetValue creates a JSON store for it.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX.Net;

namespace ZENLANIX.DS
{
    public class DataStoreManager : Manager
    {
        public const string PlayerInfo = "playerinfo";
        public const string PlayerInfoUpdate = "playerInfoUpdate";

        /// <summary>
        /// Register overwrites any store already held under the same id.
        /// </summary>
        private Dictionary<string, DataStore> stores_ = new Dictionary<string, DataStore>();
        /// <summary>
        /// Holds the last positive version per store, which PreFetch sends as "dsVersion" when
        /// Facade.SendDSVersion is set.
        /// </summary>
        private Dictionary<string, int> versions_ = new Dictionary<string, int>();
        /// <summary>
        /// Filled only from the config, so stores registered later are never written by server
        /// events.
        /// </summary>
        private HashSet<string> declared_ = new HashSet<string>();

        public Dictionary<string, int> versions { get { return versions_; } }

        public override void Initialize(Facade facade, FacadeConfig config)
        {
            base.Initialize(facade, config);
            if (config.dsConfig != null && config.dsConfig.stores != null)
            {
                foreach (var s in config.dsConfig.stores)
                {
                    declared_.Add(s.id);
                    Register(new DataStoreJson(s.id, null));
                }
            }
            emitter.On<ResponseHead, JToken>("OnNetEvent", OnNetEvent);
        }

        public void Register(DataStore ds)
        {
            stores_[ds.id] = ds;
        }

        public void UnRegister(DataStore ds)
        {
            DataStore cur;
            // The store is removed only if it is the same instance, so removing an old store
            // leaves a replacement under that id in place.
            if (stores_.TryGetValue(ds.id, out cur) && cur == ds)
                stores_.Remove(ds.id);
        }

        public DataStore GetDataStore(string id)
        {
            DataStore ds = null;
            // A null id returns null here instead of reaching the dictionary, which throws on a
            // null key.
            if (id != null)
                stores_.TryGetValue(id, out ds);
            return ds;
        }

        public object GetValue(string id, string path)
        {
            var ds = GetDataStore(id);
            return ds == null ? null : ds.GetValue(path);
        }

        public void SetValue<T>(string id, string path, T value)
        {
            var ds = GetDataStore(id);
            if (ds == null)
            {
                ds = new DataStoreJson(id, null);
                Register(ds);
            }
            ds.SetValue(path, value);
        }

        public void clearDataStoreVersion(string id)
        {
            versions_.Remove(id);
        }

        // A server event named after a declared store replaces that store; playerInfoUpdate is also merged into playerinfo.
        private void OnNetEvent(ResponseHead head, JToken data)
        {
            if (!declared_.Contains(head.id))
                return;
            // A version of 0 or less keeps the previously stored version.
            if (head.version > 0)
                versions_[head.id] = head.version;
            // The event data replaces the whole store.
            SetValue(head.id, string.Empty, data);

            var update = data as JObject;
            if (head.id != PlayerInfoUpdate || update == null)
                return;
            var info = GetDataStore(PlayerInfo);
            // If playerinfo is missing or its root is not an object, a copy of the update becomes
            // the whole playerinfo.
            var root = info == null ? null : info.GetValue(string.Empty) as JObject;
            if (root == null)
            {
                SetValue(PlayerInfo, string.Empty, update.DeepClone());
                return;
            }
            // The merge is top-level only. For example, {"gold":5,"bag":{"a":1}} merged with
            // {"bag":{"b":2}} gives {"gold":5,"bag":{"b":2}}. Deep clones keep playerinfo from
            // sharing tokens with the update store.
            foreach (var p in update.Properties())
                root[p.Name] = p.Value.DeepClone();
            // Writing the root directly bypasses SetValue, so subscribers must be notified here.
            info.NotifyChanged(string.Empty);
        }
    }
}
