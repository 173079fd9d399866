/*
 * Receives named actions together with their data and sender.
 */
namespace ValnoVia.Core
{
	public interface IActionHandler
	{
		void handleAction(string action, object data, object sender);
	}
}
