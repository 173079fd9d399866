/*
 * Declares two enums naming a tree traversal's direction and its visiting order.
 */
namespace System.Collections.Generic
{
    /// <summary>
    /// Traversal Direction
    /// </summary>
    public enum TreeTraversalDirection
    {
        TopDown,
        BottomUp
    }

    public enum TreeTraversalType
    {
        Siblings,
        DepthFirst,
        BreadthFirst
    }
}
