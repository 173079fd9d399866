/*
 * Sends HTTP requests through Unity's WWW inside a coroutine, retrying failed attempts and filling
 * a Response that PostFetch receives. Fetch drives the attempt loop. For each attempt, Generate
 * adds the server clock and the attempt index to the request and builds the WWW object, then Fetch
 * polls it for up to 20 seconds and decides success from the error and the body. A JSON 'ts' field
 * updates the shared Time.Now, which the next Generate sends back. Keep-alive is only a stored
 * flag, and IsDone reports every request as finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ZENLANIX.Net
{
    public class WWWEndPoint : HttpEndPoint
    {
        public WWWEndPoint(string endPoint, EndPointOptions options)
            : base(endPoint, options)
        {

        }

        public override void StartKeepAlive()
        {

            _keepAlive = true;
        }

        public override void StopKeepAlive()
        {

            _keepAlive = false;
        }

        /// <summary>
        /// Reports true for any id; no per-request state is tracked here.
        /// </summary>
        public override bool IsDone(int requestId)
        {
            return true;
        }

        protected override IEnumerator Fetch(Request req)
        {
            PreFetch(req);

            Response res = new Response(req);
            ValnoVia.Util.KDebug.Log("WWW Start Fetch :"+req.url);
            // numRetries counts extra attempts, so the loop runs numRetries + 1 times; with 2 it
            // tries attempts 0, 1 and 2.
            int kNumRetries = req.numRetries;
            for (int retry = 0; retry <= kNumRetries; retry++)
            {
                if (!HasInternetConnectivity)
                {
                    Debug.Log("No internet connectivity");
                    res.error = "ID_SPARX_ERROR_NOT_CONNECTED";
                    res.fatal = true;
                    break;
                }
                // Backoff starts from the third attempt: attempt 2 waits 4 seconds and attempt 3
                // waits 8, while attempts 0 and 1 run at once.
                if (retry > 1)
                {
                    yield return new WaitForSeconds(Mathf.Pow(2, retry));
                }

                // A breach flag on either guard ends the fetch as fatal without sending anything.
                if (SafeValue.Breach || Memory.Breach)
                {
                    res.fatal = true;
                    res.error = "ID_SPARX_ERROR_UNKNOWN";
                    break;
                }
                var www = Generate(req, retry);

                //www timeouts are broken, send a alternative timeout
                float start = Time.realtimeSinceStartup;
                while (!www.isDone && (Time.realtimeSinceStartup - start) < 20)
                {
                    yield return 1;
                }
                string www_error = www.error;
                // Still not done after the 20-second wait, so the attempt fails with 'timeout' and
                // falls into the fatal branch below.
                if (!www.isDone)
                {
                    www_error = "timeout";     
                }


                res.timeTaken = (int)((Time.realtimeSinceStartup - start) * 1000);

                //downloaded
                if (string.IsNullOrEmpty(www_error) && req.dataCallback != null)
                {
                    // With a data callback the body is not parsed here, and any attempt without an
                    // error counts as success.
                    res.sucessful = true;
                    res.fatal = false;
                    res.sessionError = false;
                    break;
                }
                else if (string.IsNullOrEmpty(www_error) && !string.IsNullOrEmpty(www.text))
                {
                    // Text responses are parsed as a JSON object; an 'error' property turns the
                    // attempt into a failure even though the transfer itself succeeded.
                    res.text = www.text ?? string.Empty;
                    Debug.Log("Result: " + res.text);
                    res.error = null;
                    try
                    {
                        var json = JSON.ParseObject<JObject>(www.text);
                        if (json == null)
                        {
                            res.error = "Failed to decode json: " + www.text;
                        }
                        else
                        {
                            if (json.Property("error") != null)
                            {
                                res.error = json.Value<string>("error");
                            }
                            if (json.Property("ts") != null)
                            {
                                // The server timestamp is stored globally, and Generate sends it
                                // back as 'ts' on later requests.
                                Time.Now = json.Value<int>("ts");
                            }
                            res.data = json;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("failed to decode www " + e);
                        // The exception object itself becomes the error, so the success check
                        // below fails; with no parsed data, retry_value stays false and the loop
                        // stops.
                        res.error = e;
                        InnerHandleException(e, "101", true);
                    }
                    if (res.error == null)
                    {
                        res.sucessful = true;
                        res.fatal = false;
                        res.sessionError = false;
                        break;
                    }
                    // A server-reported error is retried only when the JSON carries 'retry': true;
                    // otherwise the loop stops with this error. For example,
                    // {"error":"x","retry":true} leads to another attempt.
                    bool retry_value = false;
                    if (res.data != null && res.data.Property("retry") != null)
                    {
                        retry_value = res.data.Value<bool>("retry");
                    }
                    if (!retry_value)
                    {
                        Debug.LogWarning("skipping retry");
                        break;
                    }
                }
                else
                {
                    // Transport errors, timeouts and empty bodies are marked fatal, but the loop
                    // still runs until attempts run out, so PostFetch sees the last attempt's
                    // error.
                    res.error = www_error ?? "unknown";
                    res.fatal = true;
                }
            }

            // Reached on every exit from the loop, including the early breaks.
            PostFetch(res);
        }

        private UnityEngine.WWW Generate(Request r, int retry)
        {
            UnityEngine.WWW o = null;
            byte[] post_data = null;
            if (Time.Valid)
            {
                // The timestamp is added only when Time.Valid holds.
                r.AddQuery("ts", Time.Now);
            }
            if (retry > 0)
            {
                // The same request object is reused across attempts, so query values are added to
                // it again on each call.
                r.AddQuery("retry", retry);
            }
            if (r.isPost)
            {
                Debug.Log("Post: " + r.url + "\n" + r.ToString());
                string data_str = r.ToString();
                // Only post requests get a body: the request's string form encoded as UTF-8. Other
                // requests pass null post data.
                post_data = System.Text.Encoding.UTF8.GetBytes(data_str);
            }
            o = new UnityEngine.WWW(r.url, post_data);

            return o;
        }
        private bool _keepAlive;
        private int nextId_ = 1;
    }
}
