/*
 * Settings for a text input: initial text, character limit, screen rectangle, keyboard gap, and
 * what happens on done or on touching outside.
 */
namespace ValnoVia.NewInput
{
	public class KInputParameter
	{
		public string text;
		public int maxChars;
		public int x;
		public int y;
		public int width;
		public int height;
		public int keepKeyboardDistance;
		public KIMAction inputAction;
		public bool clearAfterClickDone;
		public bool finishWhileClickDone;
		public bool finishWhileTouchOut;
	}
}
