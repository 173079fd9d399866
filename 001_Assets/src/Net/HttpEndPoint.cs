/*
 * Service queues a request with its callback in userData and starts one Serve coroutine if none is
 * running. Serve steps each subclass Fetch by hand, so an exception from it is logged, emitted as
 * "systemException", and followed by the next request. PreFetch prepares a request by copying the
 * shared data. PostFetch dispatches a response's server events and then, only on success, its
 * callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ZENLANIX.Net
{
    // An API endpoint: requests are served one after another; each reply's events are emitted as "OnNetEvent".
    public abstract class HttpEndPoint
    {
        protected string endPoint_;
        protected EndPointOptions options_;
        /// <summary>
        /// Key-value pairs copied into every request by PreFetch.
        /// </summary>
        private List<KeyValuePair<string, object>> data_ = new List<KeyValuePair<string, object>>();
        private Queue<Request> queue_ = new Queue<Request>();
        /// <summary>
        /// True while Serve runs, which keeps a second Serve from starting.
        /// </summary>
        private bool busy_;

        public HttpEndPoint(string endPoint, EndPointOptions options)
        {
            endPoint_ = endPoint;
            options_ = options ?? new EndPointOptions();
        }

        public string Url { get { return endPoint_; } }

        public void AddData(string key, object value) { Request.Put(data_, key, value); }
        public void DelData(string key) { data_.RemoveAll(x => x.Key == key); }
        public void ClearData() { data_.Clear(); }

        public string GetData(string key)
        {
            int i = data_.FindIndex(x => x.Key == key);
            return i < 0 ? null : Request.Text(data_[i].Value);
        }

        public void Service(Request req, Action<Response> callback = null)
        {
            // The callback, even a null one, replaces whatever userData held.
            req.userData = callback;
            queue_.Enqueue(req);
            if (!busy_)
            {
                busy_ = true;
                Coroutines.Run(Serve());
            }
        }

        private IEnumerator Serve()
        {
            // Requests queued while serving are picked up by this same loop.
            while (queue_.Count > 0)
            {
                IEnumerator fetch = Fetch(queue_.Dequeue());
                while (true)
                {
                    // C# forbids yield return inside a try that has a catch, so only MoveNext is
                    // wrapped.
                    try
                    {
                        if (!fetch.MoveNext())
                            break;
                    }
                    catch (Exception e)
                    {
                        // The failed request is dropped without its callbacks being called.
                        InnerHandleException(e, ErrorType.FATAL_ERROR_RECEIVE_DATA_HANDLE, true);
                        break;
                    }
                    yield return fetch.Current;
                }
            }
            busy_ = false;
        }

        protected abstract IEnumerator Fetch(Request req);
        public virtual bool IsDone(int requestId) { return true; }
        public virtual void StartKeepAlive() { }
        public virtual void StopKeepAlive() { }

        protected bool HasInternetConnectivity
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        protected void PreFetch(Request req)
        {
            // The copy keeps later AddData or DelData calls from changing a request already built.
            req.common_ = new List<KeyValuePair<string, object>>(data_);
            var facade = Facade.Instance;
            if (facade.SendDSVersion && facade.dataStoreManager != null)
                req.AddData("dsVersion", facade.dataStoreManager.versions);
            // Retrying requests are bracketed by "OnConnecting" true here and false in PostFetch.
            if (req.needRetry)
                facade.emitter.Emit<bool>("OnConnecting", true);
        }

        protected void PostFetch(Response res)
        {
            var req = res.request;
            var emitter = Facade.Instance.emitter;
            if (req.needRetry)
                emitter.Emit<bool>("OnConnecting", false);

            // Events are dispatched before the success check, so they apply even when the response
            // failed.
            var events = res.data == null ? null : res.data["events"] as JArray;
            if (events != null)
            {
                foreach (var e in events)
                {
                    var head = new ResponseHead(e);
                    // A request's own action callback receives the events instead of the emitter,
                    // so DataStoreManager does not see them.
                    if (req.actionCallBack != null)
                        req.actionCallBack(head, e["data"]);
                    else
                        emitter.Emit<ResponseHead, JToken>("OnNetEvent", head, e["data"]);
                }
            }

            // A failed response emits "net_error" and calls none of the request's callbacks.
            if (!res.sucessful)
            {
                Debug.LogWarning("Request failed: " + req.url + " " + res.error);
                emitter.Emit<Response>("net_error", res);
                return;
            }
            if (req.textCallback != null)
                req.textCallback(res.text);
            // Receives the UTF-8 bytes of the text, or an empty array when there is no text.
            if (req.dataCallback != null)
                req.dataCallback(Encoding.UTF8.GetBytes(res.text ?? string.Empty));
            var callback = req.userData as Action<Response>;
            if (callback != null)
                callback(res);
        }

        protected void InnerHandleException(Exception e, string type, bool restart)
        {
            Debug.LogError(e.ToString());
            // The restart flag is only passed on to the listeners.
            Facade.Instance.emitter.Emit<Exception, string, bool>("systemException", e, type, restart);
        }
    }
}
