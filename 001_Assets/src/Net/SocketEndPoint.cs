/*
 * Runs API requests over one TCP connection that is opened when needed and reused between
 * requests. Fetch is a coroutine: each attempt hands the blocking exchange to a worker task and
 * polls it every frame until it ends or options_.timeout passes. It then decodes the JSON reply
 * and decides whether to retry. Exchange holds a lock on the endpoint while it writes the request
 * and reads the reply. Close nulls the shared client and stream so that the next Exchange
 * reconnects.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using ValnoVia.Net;

namespace ZENLANIX.Net
{
    // The API over one kept-alive TCP connection (HTTP/1.1) to the server's KSEndPoint, or to the http_proxy when one is set.
    public class SocketEndPoint : HttpEndPoint
    {
        private TcpClient client_;
        private Stream stream_;
        private bool keepAlive_ = true;
        private bool viaProxy_;

        public SocketEndPoint(string endPoint, EndPointOptions options)
            : base(endPoint, options)
        {
        }

        public override void StartKeepAlive() { keepAlive_ = true; }

        /// <summary>
        /// Besides clearing the flag, this drops any open connection at once; StartKeepAlive only
        /// sets the flag and leaves reconnecting to the next Exchange.
        /// </summary>
        public override void StopKeepAlive()
        {
            keepAlive_ = false;
            Close();
        }

        protected override IEnumerator Fetch(Request req)
        {
            PreFetch(req);
            Response res = new Response(req);
            // Attempt 0 plus numRetries retries: numRetries = 2 allows up to three attempts, and
            // the response keeps whatever the last attempt left in it.
            for (int retry = 0; retry <= req.numRetries; retry++)
            {
                if (!HasInternetConnectivity)
                {
                    res.error = "ID_SPARX_ERROR_NOT_CONNECTED";
                    res.fatal = true;
                    break;
                }
                // Backoff starts at the third attempt: retry 2 waits 2^2 = 4 seconds and retry 3
                // waits 8, while the first retry goes at once.
                if (retry > 1)
                    yield return new WaitForSeconds(Mathf.Pow(2, retry));
                if (SafeValue.Breach || Memory.Breach)
                {
                    res.fatal = true;
                    res.error = "ID_SPARX_ERROR_UNKNOWN";
                    break;
                }
                // AddQuery replaces an earlier key, so each retry carries the current "ts" and a
                // single "retry" count instead of duplicates.
                if (Time.Valid)
                    req.AddQuery("ts", Time.Now);
                if (retry > 0)
                    req.AddQuery("retry", retry);

                float start = Time.realtimeSinceStartup;
                // The socket work blocks, so it runs off the main thread while this coroutine
                // yields one frame at a time.
                Task<string> task = Task.Run(() => Exchange(req));
                while (!task.IsCompleted && Time.realtimeSinceStartup - start < options_.timeout)
                    yield return null;
                res.timeTaken = (int)((Time.realtimeSinceStartup - start) * 1000);
                // On a timeout or an exception the connection is closed so the next attempt
                // reconnects. A non-200 status also lands here, as the IOException from ReadReply,
                // for example "HTTP 500".
                if (!task.IsCompleted || task.IsFaulted)
                {
                    Close();
                    res.error = task.IsFaulted ? task.Exception.GetBaseException().Message : "timeout";
                    res.fatal = true;
                    continue;
                }

                res.text = task.Result;
                res.error = null;
                res.fatal = false;
                JObject json = null;
                try { json = JSON.ParseObject<JObject>(res.text); }
                catch (Exception e) { InnerHandleException(e, ErrorType.FATAL_ERROR_BAD_JSON, true); }
                // Text that cannot be decoded ends the loop without a retry and, unlike a
                // transport failure, leaves fatal false.
                if (json == null)
                {
                    res.error = "Failed to decode json: " + res.text;
                    break;
                }
                res.data = json;
                if (json.Property("ts") != null)
                    Time.Now = json.Value<int>("ts");
                if (json.Property("error") == null)
                {
                    res.sucessful = true;
                    break;
                }
                res.error = json.Value<string>("error");
                // A server error is retried only when the reply also carries "retry": true;
                // otherwise the loop stops and keeps that error.
                if (json.Property("retry") == null || !json.Value<bool>("retry"))
                    break;
            }
            PostFetch(res);
        }

        private string Exchange(Request req)
        {
            // Serializes exchanges, because every request shares one stream and each reply must be
            // read before the next request is written.
            lock (this)
            {
                Uri uri = new Uri(req.url);
                if (client_ == null || !client_.Connected)
                    Connect(uri);
                byte[] body = req.isPost ? Encoding.UTF8.GetBytes(req.ToString()) : new byte[0];
                var head = new StringBuilder();
                // Through a proxy the request line needs the full URI; on a direct connection it
                // needs only the path and query.
                head.Append(req.isPost ? "POST " : "GET ").Append(viaProxy_ ? uri.AbsoluteUri : uri.PathAndQuery).Append(" HTTP/1.1\r\n");
                head.Append("Host: ").Append(uri.Authority).Append("\r\nConnection: ").Append(keepAlive_ ? "keep-alive" : "close").Append("\r\n");
                if (req.isPost)
                    head.Append("Content-Type: application/x-www-form-urlencoded\r\nContent-Length: ").Append(body.Length).Append("\r\n");
                head.Append("\r\n");
                byte[] h = Encoding.ASCII.GetBytes(head.ToString());
                stream_.Write(h, 0, h.Length);
                stream_.Write(body, 0, body.Length);
                stream_.Flush();
                return ReadReply();
            }
        }

        private void Connect(Uri uri)
        {
            Close();
            string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
            // The proxy is read from http_proxy, then HTTP_PROXY; a loopback target always
            // connects directly.
            viaProxy_ = !string.IsNullOrEmpty(proxy) && !uri.IsLoopback;
            KSEndPoint ep = viaProxy_ ? new KSEndPoint(new Uri(proxy).Host, new Uri(proxy).Port) : new KSEndPoint(uri.Host, uri.Port);
            client_ = new TcpClient(ep.server, ep.port);
            stream_ = new BufferedStream(client_.GetStream());
        }

        private void Close()
        {
            if (client_ != null)
                client_.Close();
            client_ = null;
            stream_ = null;
        }

        private string ReadReply()
        {
            string status = ReadLine();
            string[] parts = status.Split(' ');
            // A status line "HTTP/1.1 200 OK" splits so that parts[1] = "200"; a line with no
            // space gives code 0, which later fails as non-200.
            int code = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            int length = -1;
            bool chunked = false, close = !keepAlive_;
            for (string line = ReadLine(); line.Length > 0; line = ReadLine())
            {
                int c = line.IndexOf(':');
                string name = line.Substring(0, c).Trim().ToLowerInvariant(), value = line.Substring(c + 1).Trim();
                if (name == "content-length") length = int.Parse(value);
                else if (name == "transfer-encoding") chunked = value.ToLowerInvariant().Contains("chunked");
                else if (name == "connection") close |= value.ToLowerInvariant() == "close";
            }
            var body = new MemoryStream();
            if (chunked)
            {
                // Each chunk starts with a hex size line, for example "1a" = 26 bytes, with any
                // ";extension" dropped. It ends with a CRLF that is read and discarded. A size of
                // 0 ends the body.
                for (int n = Convert.ToInt32(ReadLine().Split(';')[0], 16); n > 0; n = Convert.ToInt32(ReadLine().Split(';')[0], 16))
                {
                    ReadBytes(body, n);
                    ReadLine();
                }
                while (ReadLine().Length > 0) { }
            }
            else if (length >= 0)
                ReadBytes(body, length);
            else
            {
                // With neither a length nor chunking, the body lasts until the peer closes, so the
                // connection cannot be reused.
                stream_.CopyTo(body);
                close = true;
            }
            if (close)
                Close();
            if (code != 200)
                throw new IOException("HTTP " + code);
            return Encoding.UTF8.GetString(body.ToArray());
        }

        private string ReadLine()
        {
            var sb = new StringBuilder();
            for (int b = stream_.ReadByte(); b != '\n'; b = stream_.ReadByte())
            {
                if (b < 0)
                    throw new IOException("connection closed");
                if (b != '\r')
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        private void ReadBytes(MemoryStream to, int n)
        {
            var buf = new byte[n];
            // Read may return fewer bytes than asked for, so this loops until all n have arrived.
            for (int got = 0; got < n; )
            {
                int r = stream_.Read(buf, got, n - got);
                if (r <= 0)
                    throw new IOException("connection closed");
                got += r;
            }
            to.Write(buf, 0, n);
        }
    }
}
