/*
 * Builds one API call. Each time url is read, the escaped query pairs are appended to the base
 * URL. ToString encodes the form data as the POST body, after the common pairs in common_. Query
 * and data keys are kept unique: a later value replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZENLANIX.Net
{
    public class Request
    {
        private string url_ = string.Empty;
        private List<KeyValuePair<string, string>> query_ = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, object>> data_ = new List<KeyValuePair<string, object>>();
        internal List<KeyValuePair<string, object>> common_;

        public bool isPost = true;
        public int numRetries;
        public bool needRetry = true;
        public object userData;
        public Action<byte[]> dataCallback;
        public Action<string> textCallback;
        public Action<ResponseHead, JToken> actionCallBack;

        public string url
        {
            get
            {
                if (query_.Count == 0)
                    return url_;
                var sb = new StringBuilder(url_);
                // The first pair uses '?' unless the base URL already has one, so "a/b" with ts=5
                // and retry=1 reads "a/b?ts=5&retry=1".
                for (int i = 0; i < query_.Count; ++i)
                    sb.Append(i == 0 && url_.IndexOf('?') < 0 ? '?' : '&').Append(query_[i].Key).Append('=').Append(query_[i].Value);
                return sb.ToString();
            }
            set { url_ = value ?? string.Empty; }
        }

        public void AddData(string key, object value)
        {
            Put(data_, key, value);
        }

        public void AddQuery(string key, object value)
        {
            // Replaces any earlier pair with the same key; the value is JSON-encoded unless it is
            // already a string, then percent-escaped.
            query_.RemoveAll(x => x.Key == key);
            query_.Add(new KeyValuePair<string, string>(key, Uri.EscapeDataString(Text(value))));
        }

        // The POST body: the endpoint's common data, then the request's own data (which wins on a clash).
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (common_ != null)
            {
                foreach (var kv in common_)
                    if (data_.FindIndex(x => x.Key == kv.Key) < 0)
                        Append(sb, kv);
            }
            foreach (var kv in data_)
                Append(sb, kv);
            return sb.ToString();
        }

        internal static void Put(List<KeyValuePair<string, object>> list, string key, object value)
        {
            // Keeps each key once and in its first position: a second Put for the same key
            // overwrites the value in place.
            int i = list.FindIndex(x => x.Key == key);
            if (i >= 0)
                list[i] = new KeyValuePair<string, object>(key, value);
            else
                list.Add(new KeyValuePair<string, object>(key, value));
        }

        internal static string Text(object value)
        {
            if (value == null)
                return string.Empty;
            var s = value as string;
            // Strings pass through unquoted and other values become JSON, so 5 gives "5" and true
            // gives "true"; null gives an empty string.
            return s ?? JsonConvert.SerializeObject(value);
        }

        private static void Append(StringBuilder sb, KeyValuePair<string, object> kv)
        {
            // Pairs are joined with '&', and both keys and values are percent-escaped.
            if (sb.Length > 0)
                sb.Append('&');
            sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(Text(kv.Value)));
        }
    }
}
