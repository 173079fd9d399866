/*
 * Keyboard action choices for text input; Done is the only one.
 */
namespace ValnoVia.NewInput
{
	public enum KIMAction
	{
		KIMActionDone
	}
}
