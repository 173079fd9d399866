/*
 * Kinds of input result: send, cancel or keyboard change.
 */
namespace ValnoVia.NewInput
{
	public enum KInputResultAction
	{
		KInputResultActionSend,
		KInputResultActionInputCancel,
		KInputResultActionKeyBoardChanged
	}
}
