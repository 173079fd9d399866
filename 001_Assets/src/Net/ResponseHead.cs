using Newtonsoft.Json.Linq;

namespace ZENLANIX.Net
{
    // The head of one event of a reply: {"id": ..., "version": ..., "data": ...}.
    public class ResponseHead
    {
        public string id;
        public int version;

        public ResponseHead(JToken head)
        {
            id = head.Value<string>("id");
            JToken v = head["version"];
            if (v != null && v.Type == JTokenType.Integer)
                version = v.Value<int>();
        }
    }
}
