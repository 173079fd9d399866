/*
 * Receives the result of a text input session.
 */
namespace ValnoVia.NewInput
{
	public interface IKInputTarget
	{
		void handleResut(KInputResult result);
	}
}
