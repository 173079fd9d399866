/*
 * Keeps the configured events by id and turns an id into a Request whose URL and retry settings
 * come from that event, with the base URL read from the facade's API endpoint.
 */
using System.Collections.Generic;

namespace ZENLANIX.Net
{
    public static class NetEventsFactory
    {
        private static Dictionary<string, NetEventsConfig.NetEvent> events_ = new Dictionary<string, NetEventsConfig.NetEvent>();

        public static void Initialize(NetEventsConfig config)
        {
            events_.Clear();
            if (config != null && config.events != null)
            {
                // A later entry with the same id replaces an earlier one.
                foreach (var e in config.events)
                    events_[e.id] = e;
            }
        }

        public static Request CreateRequest(string id)
        {
            NetEventsConfig.NetEvent e;
            events_.TryGetValue(id, out e);
            var req = new Request();
            string baseUrl = Facade.Instance.apiEndPoint != null ? Facade.Instance.apiEndPoint.Url : string.Empty;
            if (baseUrl.Length > 0 && !baseUrl.EndsWith("/"))
                baseUrl += "/";
            // An unknown id, or an event without a path, uses the id itself as the path, so base
            // "api" and id "login" give "api/login".
            req.url = baseUrl + (e != null && !string.IsNullOrEmpty(e.path) ? e.path : id);
            if (e != null)
            {
                req.isPost = e.isPost;
                req.numRetries = e.numRetries;
                req.needRetry = e.needRetry;
            }
            return req;
        }
    }
}
