// Stand-in for UnityHTTP's HTTP.Response: the body of a finished request.
namespace HTTP
{
	public class Response
	{
		public byte[] Bytes { get; private set; }

		public Response(byte[] bytes)
		{
			Bytes = bytes;
		}
	}
}
