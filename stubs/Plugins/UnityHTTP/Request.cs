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
		static readonly HttpClient client = new HttpClient();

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
			using (HttpResponseMessage res = await client.SendAsync(msg)) {
				res.EnsureSuccessStatusCode();
				return await res.Content.ReadAsByteArrayAsync();
			}
		}
	}
}
