namespace ValnoVia.Core
{
	// the screen area a test scene draws in
	public static class RealRect
	{
		public static float x;
		public static float y;
		public static float width;
		public static float height;
	}
}
