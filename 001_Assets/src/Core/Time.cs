/*
 * Before Now is first assigned, it reads the device's UTC clock. Afterwards it is the assigned
 * value plus whole seconds of real time since the assignment, so changes to the device clock no
 * longer affect it.
 */
namespace ZENLANIX
{
    // Unity's clock plus the server time (unix seconds) taken from the "ts" of every reply.
    public static class Time
    {
        private static int now_;
        private static float setAt_;
        private static bool valid_;

        public static float deltaTime { get { return UnityEngine.Time.deltaTime; } }
        public static float realtimeSinceStartup { get { return UnityEngine.Time.realtimeSinceStartup; } }

        public static bool Valid { get { return valid_; } }

        public static int Now
        {
            get
            {
                if (!valid_)
                    return (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // For example, if Now is set to 1000 at 50.2 s and read at 53.9 s, 3.7 truncates
                // to 3, giving 1003.
                return now_ + (int)(UnityEngine.Time.realtimeSinceStartup - setAt_);
            }
            set
            {
                now_ = value;
                setAt_ = UnityEngine.Time.realtimeSinceStartup;
                valid_ = true;
            }
        }

        public static int Since(int time)
        {
            // The result is negative for a time in the future.
            return Now - time;
        }
    }
}
