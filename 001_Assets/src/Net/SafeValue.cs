namespace ZENLANIX.Net
{
    // Anti-tamper: a masked guard value; a breach is reported once the stored value no longer unmasks to the guard.
    public static class SafeValue
    {
        private const int Guard = 0x5AFE7A1;
        private static readonly int key_ = new System.Random().Next(1, int.MaxValue);
        private static int masked_ = Guard ^ key_;

        public static bool Breach
        {
            get { return (masked_ ^ key_) != Guard; }
        }
    }
}
