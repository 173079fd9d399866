namespace ZENLANIX.UI
{
    // Editor kinds of an exposed property (third argument of ExposeProperty).
    public static class UI_TYPE
    {
        public const int UI_BOOL = 1;
        public const int UI_INT = 2;
        public const int UI_FLOAT = 3;
        public const int UI_VECTOR = 4;
        public const int UI_VECTOR2 = 5;
        public const int UI_NODE = 7;
        public const int UI_NODE_PREFAB = 8;
    }
}
