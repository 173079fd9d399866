/*
 * Outcome of text input: the action, the entered text and the keyboard bounds.
 */
using ValnoVia.Core;

namespace ValnoVia.NewInput
{
	public class KInputResult
	{
		public class ExtraData
		{
			public KRect keyboard;
		}

		public KInputResultAction action;
		public string inputText;
		public ExtraData extraData;
	}
}
