using System.Collections.Generic;

namespace ZENLANIX.DS
{
    // config/DataStore: the stores that server events fill, e.g. {"stores":[{"id":"playerinfo"}]}.
    public class DataStoreConfig
    {
        public class StoreInfo
        {
            public string id;
        }

        public List<StoreInfo> stores = new List<StoreInfo>();
    }
}
