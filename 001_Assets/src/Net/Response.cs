/*
 * Holds the outcome of one Request: the decoded JSON and raw text, the error and whether it was
 * fatal, and the time taken in milliseconds.
 */
using Newtonsoft.Json.Linq;

namespace ZENLANIX.Net
{
    public class Response
    {
        public Request request;
        public JObject data;
        public string text;
        public object error;
        public bool fatal;
        public bool sucessful;
        public bool sessionError;
        public int timeTaken;

        public Response(Request req)
        {
            request = req;
        }
    }
}
