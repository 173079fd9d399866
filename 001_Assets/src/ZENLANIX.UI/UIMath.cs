/*
 * Pivots here measure x rightward and y downward as fractions of a node's size, so (0,0) is the
 * top-left corner and (1,1) the bottom-right. The conversions scale between UI pixels and world
 * units at a fixed 100 pixels per unit.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // Pivots (x right, y down, 0..1 over a node) and conversions between UI pixels and world units.
    public static class UIMath
    {
        /// <summary>
        /// For example, 250 pixels are 2.5 units, and 1.5 units are 150 pixels.
        /// </summary>
        public const float PixelsPerUnit = 100f;

        public static readonly Vector2 TopLeft = new Vector2(0f, 0f);
        public static readonly Vector2 TopCenter = new Vector2(0.5f, 0f);
        public static readonly Vector2 TopRight = new Vector2(1f, 0f);
        public static readonly Vector2 LeftCenter = new Vector2(0f, 0.5f);
        public static readonly Vector2 Center = new Vector2(0.5f, 0.5f);
        public static readonly Vector2 RightCenter = new Vector2(1f, 0.5f);
        public static readonly Vector2 BottomLeft = new Vector2(0f, 1f);
        public static readonly Vector2 BottomCenter = new Vector2(0.5f, 1f);
        public static readonly Vector2 BottomRight = new Vector2(1f, 1f);

        public static Vector2 GetPivot(SpriteAlignment alignment)
        {
            switch (alignment)
            {
                case SpriteAlignment.TopLeft: return TopLeft;
                case SpriteAlignment.TopCenter: return TopCenter;
                case SpriteAlignment.TopRight: return TopRight;
                case SpriteAlignment.LeftCenter: return LeftCenter;
                case SpriteAlignment.RightCenter: return RightCenter;
                case SpriteAlignment.BottomLeft: return BottomLeft;
                case SpriteAlignment.BottomCenter: return BottomCenter;
                case SpriteAlignment.BottomRight: return BottomRight;
                // Center and every other value, Custom included, map to the centre.
                default: return Center;
            }
        }

        // Where a sprite's own pivot (its local origin) sits in its bounds, as a UI pivot.
        public static Vector3 GetPivot(Bounds bounds)
        {
            // For example, bounds from (-0.5,-0.25) to (0.5,0.75) give (0.5,0.75): the origin sits
            // halfway across and three quarters down from the top. Zero-size bounds divide by zero
            // and give NaN or infinity.
            return new Vector3(-bounds.min.x / bounds.size.x, bounds.max.y / bounds.size.y, 0f);
        }

        public static float PixelToUnit(float pixel)
        {
            return pixel / PixelsPerUnit;
        }

        public static Vector3 PixelToUnit(Vector2 pixel)
        {
            return new Vector3(pixel.x / PixelsPerUnit, pixel.y / PixelsPerUnit, 0f);
        }

        public static Vector2 UnitToPixel(Vector2 unit)
        {
            return new Vector2(unit.x * PixelsPerUnit, unit.y * PixelsPerUnit);
        }
    }
}
