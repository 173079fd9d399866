namespace ZENLANIX.Net
{
    // Anti-tamper: a block of memory and its checksum; a breach is reported once they no longer agree.
    public static class Memory
    {
        private static readonly byte[] block_ = Fill();
        private static readonly int sum_ = Sum(block_);

        public static bool Breach
        {
            get { return Sum(block_) != sum_; }
        }

        private static byte[] Fill()
        {
            var b = new byte[64];
            new System.Random().NextBytes(b);
            return b;
        }

        private static int Sum(byte[] b)
        {
            int s = 17;
            foreach (var x in b)
                s = s * 31 + x;
            return s;
        }
    }
}
