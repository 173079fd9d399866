/*
 * An integer rectangle: a position plus width and height, used for keyboard bounds.
 */
namespace ValnoVia.Core
{
	public class KRect
	{
		public int x;
		public int y;
		public int width;
		public int height;
	}
}
