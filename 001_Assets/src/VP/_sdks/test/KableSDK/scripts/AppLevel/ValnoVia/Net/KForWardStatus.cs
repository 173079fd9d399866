/*
 * Four states of forwarding: none, will forward, begun and ended.
 */
namespace ValnoVia.Net
{
	public enum KForWardStatus
	{
		None,
		WillForward,
		BeginForward,
		EndForward
	}
}
