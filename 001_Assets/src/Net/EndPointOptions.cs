/*
 * Settings for an HttpEndPoint, which uses a default instance when given null; timeout starts at
 * 20.
 */
namespace ZENLANIX.Net
{
    public class EndPointOptions
    {
        public float timeout = 20f;
    }
}
