// Stand-in for UnityHTTP's HTTP.Request (github andyburke/UnityHTTP, in the variant whose Send() can be yielded),
// handing on to HttpClient (no transfer gzip is asked for). A failed request or a non-success status sets `exception`.
using System;
using System.Collections;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace HTTP
{
	public class Request
	{
		static HttpClient client;
		static string clientProxy;

		// as UnityEngine.WWW: the http_proxy setting is read for every request (a test points the game at its own server)
		static HttpClient Client()
		{
			string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY") ?? "";
			lock (typeof(Request)) {
				if (client == null || proxy != clientProxy) {
					clientProxy = proxy;
					var h = new HttpClientHandler { UseProxy = proxy != "" };
					if (proxy != "") h.Proxy = new System.Net.WebProxy(proxy) { BypassProxyOnLocal = true };
					client = new HttpClient(h);
				}
				return client;
			}
		}

		public string method;
		public string uri;
		public bool acceptGzip = true;
		public bool useCache = false;
		public Exception exception;
		public Response response;

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = uri;
		}

		public IEnumerator Send()
		{
			Task<byte[]> task = Fetch();
			while (!task.IsCompleted) yield return null;
			if (task.IsFaulted) {
				exception = task.Exception.GetBaseException();
			} else {
				response = new Response(task.Result);
			}
		}

		async Task<byte[]> Fetch()
		{
			HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), uri);
			if (!useCache) msg.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
			using (HttpResponseMessage res = await Client().SendAsync(msg)) {
				res.EnsureSuccessStatusCode();
				return await res.Content.ReadAsByteArrayAsync();
			}
		}
	}
}
