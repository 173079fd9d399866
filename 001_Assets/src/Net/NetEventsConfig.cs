/*
 * The list of API events: each entry gives an id, a URL path, POST or GET, a retry count and
 * whether retries apply.
 */
using System.Collections.Generic;

namespace ZENLANIX.Net
{
    // config/NetEvent: {"events":[{"id","path","isPost","numRetries","needRetry"}, ...]}.
    public class NetEventsConfig
    {
        public class NetEvent
        {
            public string id;
            public string path;
            public bool isPost = true;
            public int numRetries;
            public bool needRetry = true;
        }

        public List<NetEvent> events = new List<NetEvent>();
    }
}
